/*
 * Main screen of an ISO image editor. It keeps one ISODisk and a current directory, lists that
 * directory's children in a RecyclerView, and turns menu and context-menu choices into creating,
 * opening, importing into, saving and extracting images. Import, save and extract go through
 * ISOCraftService: the activity stores the operation's inputs in fields and either starts the work
 * at once if the service is bound, or records a PendingAction and binds, and ServiceBound replays
 * it. Creator and extractor status and progress events drive the progress views, and every view
 * change is posted through RunOnUiThread.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.DocumentFile.Provider;
using AndroidX.RecyclerView.Widget;
using ISOCraft.Android.FS;
using ISOCraft.Android.License;
using ISOCraft.Android.Privacy;
using ISOCraft.Android.Src.Main;
using ISOCraft.Android.Src.Settings;
using ISOCraft.Android.Utils;
using ISOCraft.Model;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using static ISOCraft.Android.Src.Main.ISOCraftService;

namespace ISOCraft.Android.Main;

/// <summary>
/// The intent filter accepts ACTION_VIEW for ISO images given by file or content URI. Listing
/// screen size and orientation under ConfigurationChanges stops rotation from recreating the
/// activity, so the open disk, the pending operation inputs and the bound connection survive it.
/// </summary>
[Activity(Label = "@string/app_name", Icon = "@drawable/logo",
    MainLauncher = true, Theme = "@style/AppTheme",
    ConfigurationChanges = ConfigChanges.ScreenSize
           | ConfigChanges.Orientation)]
[IntentFilter(new[] { Intent.ActionView },
    Categories = new[] { Intent.CategoryDefault },
    DataSchemes = new[] { ContentResolver.SchemeFile, ContentResolver.SchemeContent },
    DataMimeType = "application/x-iso9660-image"
)]
public class ISOCraftActivity : AppCompatActivity
{
    // Shown only while a task runs; ShowTaskRunning toggles it.
    View StatusControlLayout;
    TextView StatusText;
    // Percent done of the file currently being processed.
    ProgressBar FileProgress;
    // Percent of all files processed in the current task.
    ProgressBar FilesProgress;
    TextView ISOVirtualPath;
    TextView ISOSize;
    LinearLayout AdViewLayout;
    ImageButton CancelButton;
    private RecyclerView gridList;
    private FileAdapter adapter;
    // The image being edited. NewISO replaces it with an empty one and OnOpenISO replaces it with
    // an opened file.
    private ISODisk disk;
    // Request code passed to RequestPermissions for the notification permission.
    public static readonly int REQUEST_PERMISSION = 1035;
    // Recreated every time disk is replaced. While it is not stopped, most menu and context
    // actions are refused.
    private ISOCreator creator;
    private ServiceConnection connection;
    // Directory whose children fill fileItemList. It starts at disk.RootDir and moves with
    // Selected and OnBackPressed.
    ISOFile CurrDir;
    // Set once a full size scan has finished for the current contents. Every change to the
    // contents clears it so that UpdateIsoSize scans again.
    bool initSize;
    // Extraction inputs are kept in fields because they must outlive the folder chooser and a
    // possible service bind before OnExtractISO reads them.
    ISOFile fileToExtract;
    AndroidFile extractDir;
    // Set by the export name prompt and read by RenameFile after the save finishes.
    bool overwrite;
    ViewMode viewMode;
    // Makes sure SetupAds builds the banner only once.
    bool adsSetup = false;
    // Kept for ServiceBound, which imports these when the service connects after a bind.
    DocumentFile importDir;
    AndroidFile[] filesToImport;
    // Source of the newest size scan. Starting a new scan cancels it, and a finished scan clears
    // it only if it is still its own.
    CancellationTokenSource tokenSource;
    // Holds the current import progress handler so that importFiles can unsubscribe it before
    // attaching a new one. Without this, each import would add another handler to the same
    // creator.
    EventHandler<ISOCreator.EventFileProgressArgs> importProgress;
    // Last extractor created. Exit and CancelJobs stop it when it is not null.
    ISOExtractor extractor;

    // The same list instance is given to the adapter, so positions from adapter.GetPosition and
    // Selected index into it. DisplayFiles rebuilds it on the UI thread.
    private readonly List<ISOFile> fileItemList = new();

    // The order matters. The connection must exist before any bind, and the views must be found
    // before SetupAds uses AdViewLayout. When ShowLicense(false) returns true, ads are set up
    // later by the license OK and privacy OK chain instead of here. With no data URI the activity
    // starts on an empty image; with one it opens that file, and OnOpenISO also creates a creator
    // through CloseISO.
    protected override void OnCreate(Bundle bundle)
    {
        base.OnCreate(bundle);

        SetContentView(Resource.Layout.main);

        SetupModels();
        SetupToolbar();
        SetupControls();

        if (!ShowLicense(false))
        {
            SetupAds();
        }

        global::Android.Net.Uri uri = Intent?.Data;
        if (uri != null)
        {
            OpenFile(uri);
        }
        else
        {
            NewISO();
        }
    }

    // A view intent reaching the already running activity opens its file. An intent without data
    // leaves the current image as it is.
    protected override void OnNewIntent(global::Android.Content.Intent intent)
    {
        base.OnNewIntent(intent);
        global::Android.Net.Uri uri = intent?.Data;
        if (uri != null)
        {
            OpenFile(uri);
        }
    }

    // FromSingleUri wraps one document rather than a folder tree, which fits a single ISO file
    // handed over by another app.
    private void OpenFile(global::Android.Net.Uri u)
    {
        DocumentFile df = DocumentFile.FromSingleUri(this, u);
        OnOpenISO(new AndroidFile(df));
    }


    // Values double as menu item ids for both the options menu and the context menu, and are cast
    // back from item.ItemId in the handlers.
    enum Action
    {
        NEW_ISO, OPEN_ISO, CLOSE_ISO, EXTRACT_ISO, REFRESH, ADD_FILES, SAVE_ISO,
        NEW_FOLDER, REMOVE_ALL, TOGGLE_VIEW, SETTINGS, LICENSE, OPEN_SOURCE_LICENSE, PRIVACY_POLICY, HELP, EXIT,
        REMOVE, RENAME, EXTRACT
    }
    // The viewMode field is never initialised, so it starts as List, the zero value.
    enum ViewMode { List, Grid }

    // Uses Java reflection to call the non-public setOptionalIconsVisible of AppCompat's
    // MenuBuilder so that icons also appear in the overflow menu. If the class or method is not
    // found, or the menu is not a MenuBuilder, the Java exception is printed and the menu stays
    // without icons.
    public static void alwaysShowMenuItemIcons(global::Android.Views.IMenu menu, bool enable)
    {
        try
        {
            Java.Lang.Reflect.Method method = Java.Lang.Class.ForName("androidx.appcompat.view.menu.MenuBuilder")
                    .GetDeclaredMethod("setOptionalIconsVisible", Java.Lang.Boolean.Type);
            method.Accessible = true;
            method.Invoke((Java.Lang.Object)menu, enable);
        }
        catch (Java.Lang.Exception e)
        {
            e.PrintStackTrace();
        }
    }

    // The menu is rebuilt each time it is prepared. Clear comes first because without it the items
    // would be added again on every call.
    public override bool OnPrepareOptionsMenu(global::Android.Views.IMenu menu)
    {

        menu.Clear();

        alwaysShowMenuItemIcons(menu, true);

        menu.Add(0, (int)Action.NEW_ISO, 0, GetString(Resource.String.NEW_ISO)).SetIcon(Resource.Drawable.ic_flip_to_blank_black_24dp).SetShowAsAction(ShowAsAction.Never);
        menu.Add(0, (int)Action.OPEN_ISO, 0, GetString(Resource.String.OPEN_ISO)).SetIcon(Resource.Drawable.ic_youtube_searched_for_black_24dp).SetShowAsAction(ShowAsAction.Never);
        menu.Add(0, (int)Action.CLOSE_ISO, 0, GetString(Resource.String.CLOSE_ISO)).SetIcon(Resource.Drawable.ic_close_black_24dp).SetShowAsAction(ShowAsAction.Never);
        menu.Add(0, (int)Action.EXTRACT_ISO, 0, GetString(Resource.String.EXPORT)).SetIcon(Resource.Drawable.ic_redo_black_24dp).SetShowAsAction(ShowAsAction.Never);

        menu.Add(0, (int)Action.SAVE_ISO, 0, GetString(Resource.String.SAVE_ISO)).SetIcon(Resource.Drawable.ic_save_black_24dp).SetShowAsAction(ShowAsAction.Never);
        menu.Add(0, (int)Action.REFRESH, 0, GetString(Resource.String.REFRESH)).SetIcon(Resource.Drawable.ic_refresh).SetShowAsAction(ShowAsAction.Never);

        menu.Add(0, (int)Action.ADD_FILES, 0, GetString(Resource.String.ADD_FILES)).SetIcon(Resource.Drawable.ic_add_black_24dp).SetShowAsAction(ShowAsAction.Never);

        menu.Add(0, (int)Action.NEW_FOLDER, 0, GetString(Resource.String.NEW_FOLDER)).SetIcon(Resource.Drawable.add_folder).SetShowAsAction(ShowAsAction.Never);
        menu.Add(0, (int)Action.REMOVE_ALL, 0, GetString(Resource.String.REMOVE_ALL)).SetIcon(Resource.Drawable.delete_folder).SetShowAsAction(ShowAsAction.Never);
        menu.Add(0, (int)Action.TOGGLE_VIEW, 0, GetString(Resource.String.TOGGLE_VIEW)).SetIcon(Resource.Drawable.ic_view_module).SetShowAsAction(ShowAsAction.Never);
        menu.Add(0, (int)Action.SETTINGS, 0, GetString(Resource.String.SETTINGS)).SetIcon(Resource.Drawable.ic_settings).SetShowAsAction(ShowAsAction.Never);

        menu.Add(0, (int)Action.LICENSE, 0, GetString(Resource.String.LICENSE)).SetIcon(Resource.Drawable.ic_copyright_black_24dp);
        menu.Add(0, (int)Action.OPEN_SOURCE_LICENSE, 0, GetString(Resource.String.OPEN_SOURCE_LICENSE)).SetIcon(Resource.Drawable.open_source);
        menu.Add(0, (int)Action.PRIVACY_POLICY, 0, GetString(Resource.String.PRIVACY_POLICY)).SetIcon(Resource.Drawable.privacy_policy);
        menu.Add(0, (int)Action.HELP, 0, GetString(Resource.String.HELP)).SetIcon(Resource.Drawable.help);
        menu.Add(0, (int)Action.EXIT, 0, GetString(Resource.String.EXIT)).SetIcon(Resource.Drawable.exit);
        return base.OnPrepareOptionsMenu(menu);

    }

    // While the creator is not stopped, only HELP, EXIT, PRIVACY_POLICY and LICENSE are let
    // through. Every other item shows the still-processing toast and returns false. The gate
    // checks the creator only.
    public override bool OnOptionsItemSelected(IMenuItem item)
    {
        var action = (Action)item.ItemId;

        if (!creator.IsStopped && action != Action.HELP && action != Action.EXIT && action != Action.PRIVACY_POLICY && action != Action.LICENSE)
        {
            Toast.MakeText(this, GetString(Resource.String.STILL_PROCESSING), ToastLength.Long).Show();
            return false;
        }


        switch (action)
        {
            case Action.NEW_ISO:
                NewISO();
                return true;
            case Action.OPEN_ISO:
                OpenISO();
                return true;
            case Action.CLOSE_ISO:
                CloseISO();
                return true;

            case Action.EXTRACT_ISO:
                // Extracts the whole image by starting from the root.
                ExtractISO(disk.RootDir);
                return true;
            case Action.REFRESH:
                Refresh();
                return true;
            case Action.ADD_FILES:
                PromptImport();
                return true;
            case Action.SAVE_ISO:
                PromptExport();
                return true;
            case Action.NEW_FOLDER:
                PromptNewFolder();
                return true;
            case Action.REMOVE_ALL:
                RemoveAll();
                return true;
            case Action.TOGGLE_VIEW:
                ToggleView();
                return true;
            case Action.SETTINGS:
                StartSettings();
                return true;

            case Action.LICENSE:
                ShowLicense(true);
                return true;
            case Action.OPEN_SOURCE_LICENSE:
                ShowOpenSourceLicense();
                return true;
            case Action.PRIVACY_POLICY:
                ShowPrivacyPolicy(true);
                return true;

            case Action.HELP:
                Help();
                return true;
            case Action.EXIT:
                Exit();
                return true;

            default:
                return false;
        }
    }

    // A null file means the whole image. The target is stored before the folder chooser opens,
    // because the result comes back later in OnActivityResult under RequestExtractISO.
    private void ExtractISO(ISOFile file = null)
    {
        if (file == null)
            file = disk.RootDir;
        this.fileToExtract = file;
        AndroidFileChooser.PromptSAFOpenDocument(this, true,
            ISOSettings.getInstance().GetExportLastDir(), AndroidFileChooser.RequestExtractISO, true);

    }

    // A new ISOExtractor is built for each run, so handlers from earlier runs stay on old
    // extractors. FINISHED_EXTRACTING hides the progress views and unbinds the service. It then
    // picks the toast from IsStopped, where stopped means the run was cancelled. If the service's
    // ExtractImage returns false, the user is told that an operation is still running.
    private void OnExtractISO(IFile dir, ISOFile file = null)
    {
        UpdateProgress("", 0, 0, 0, 0);

        extractor = new ISOExtractor(disk);
        // Filled on the first progress event and reused after that, so FilesToExtract is read only
        // once per run.
        int? filesToExtract = null;
        extractor.OnStatusChangeListener += (object sender, ISOExtractor.ExtractorStatus e) =>
        {
            switch (e)
            {

                case ISOExtractor.ExtractorStatus.EXTRACTING:
                    ShowTaskRunning(true);
                    break;
                case ISOExtractor.ExtractorStatus.FINISHED_EXTRACTING:
                    ShowTaskRunning(false);
                    Unbind();
                    if (!extractor.IsStopped)
                    {

                        RunOnUiThread(new Java.Lang.Runnable(() =>
                        {
                            Toast.MakeText(this, GetString(Resource.String.SAVE_OK), ToastLength.Short).Show();
                        }));
                    }
                    else
                    {

                        RunOnUiThread(new Java.Lang.Runnable(() =>
                        {
                            Toast.MakeText(this, GetString(Resource.String.SAVE_CANCELLED), ToastLength.Short).Show();
                        }));
                    }
                    break;
            }
        };

        extractor.OnExtractFileProgressChangeListener += (s, e) =>
        {
            string name = "Extracting: " + e.ISOFile.GetFormattedName();
            long current = e.Position;
            long total = e.Length;

            int fe = extractor.FilesExtracted;
            // The assignment expression stores the total and yields it as an int?, so .Value reads
            // it. On later events the ?? returns the cached value.
            int ft = filesToExtract ?? (filesToExtract = extractor.FilesToExtract).Value;

            UpdateProgress(name, current, total, fe, ft);
        };

        if (!connection.Service.ExtractImage(extractor, dir, file))
        {
            notifyOperationRunning();
        }
    }

    private void OpenISO()
    {
        AndroidFileChooser.PromptSAFOpenDocument(this, false,
            ISOSettings.getInstance().GetExportLastDir(), AndroidFileChooser.RequestOpenISO, true, "application/x-iso9660-image");
    }

    // Closes the current disk and starts an empty one with a new creator. SetupObservers must run
    // again because its handlers belong to the old creator. The adapter's static cache is cleared
    // so entries from the old image are not reused.
    private void NewISO()
    {
        if (disk != null)
        {
            disk.Close();
        }
        disk = new ISODisk();
        CurrDir = disk.RootDir;
        creator = new ISOCreator(disk);
        SetupObservers();
        FileAdapter.ClearCache();
        Refresh();

    }

    // Clears initSize first; otherwise UpdateIsoSize would return at once and the size would not
    // be rescanned.
    private void Refresh()
    {
        initSize = false;
        UpdateIsoSize();
        DisplayFiles();
    }

    // Runs on the thread pool because opening reads the image. CloseISO runs first, so if
    // ISODisk.Open throws, the user is left with the new empty image from NewISO and sees an error
    // toast. The Joliet setting is read each time an image is opened.
    private void OnOpenISO(IFile file)
    {
        ThreadPool.QueueUserWorkItem(state =>
        {
            try
            {
                CloseISO();
                disk = ISODisk.Open(file, ISOSettings.getInstance().GetUseJoliet());
                CurrDir = disk.RootDir;
                creator = new ISOCreator(disk);
                SetupObservers();
                FileAdapter.ClearCache();
                initSize = false;
                DisplayFiles();
                UpdateIsoSize();
            }
            catch (System.Exception e)
            {
                e.PrintStackTrace();
                RunOnUiThread(new Java.Lang.Runnable(() =>
                {
                    Toast.MakeText(this, GetString(Resource.String.FILE_OPEN_ERROR), ToastLength.Short).Show();
                }));
            }

        });
    }

    // Closing means replacing the image with a new empty one.
    private void CloseISO()
    {
        NewISO();
    }

    // The row comes from the adapter's stored position rather than from menuInfo, and the header
    // shows that entry's name.
    public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
    {

        var pos = adapter.GetPosition();
        ISOFile ifile = fileItemList[pos];
        menu.SetHeaderTitle(ifile.GetFormattedName());
        menu.Add(0, (int)Action.RENAME, 0, GetString(Resource.String.RENAME));
        menu.Add(0, (int)Action.REMOVE, 0, GetString(Resource.String.REMOVE));
        menu.Add(0, (int)Action.EXTRACT, 0, GetString(Resource.String.EXTRACT_SELECTED));

    }

    // Refused while the creator is not stopped. The position is read from the adapter again when
    // the item is chosen.
    public override bool OnContextItemSelected(global::Android.Views.IMenuItem item)
    {

        if (!creator.IsStopped)
        {
            Toast.MakeText(this, GetString(Resource.String.STILL_PROCESSING), ToastLength.Long).Show();
            return false;
        }

        var action = (Action)item.ItemId;

        var pos = adapter.GetPosition();
        ISOFile ifile = fileItemList[pos];

        switch (action)
        {
            case Action.RENAME:
                PromptRename(ifile);
                break;
            case Action.REMOVE:
                Remove(ifile);
                break;
            case Action.EXTRACT:
                ExtractISO(ifile);
                break;
        }
        return true;
    }

    // Removing each handler before adding it keeps a single subscription even if this method runs
    // more than once on the same connection.
    private void SetupModels()
    {
        connection = new ServiceConnection();
        connection.OnServiceBound -= ServiceBound;
        connection.OnServiceBound += ServiceBound;
        connection.OnServiceClosed -= ServiceClosed;
        connection.OnServiceClosed += ServiceClosed;
    }

    // Attached to whichever creator is current, and called again after each replacement.
    // FINISHED_STAGING rescans the size and reloads the list. FINISHED_SAVING runs RenameFile only
    // when the output file exists and the save was not cancelled. RenameFile closes the disk and
    // gives the written file its chosen name, and then the same file object is reopened. Each
    // FINISHED_* branch except FINISHED_SAVING unbinds right away; FINISHED_SAVING unbinds after
    // the rename step.
    private void SetupObservers()
    {

        creator.OnStatusChangeListener += (object sender, ISOCreator.ISOStatus e) =>
        {
            switch (e)
            {
                case ISOCreator.ISOStatus.STAGING:
                    ShowTaskRunning(true);
                    // The -1 values leave both bars unchanged and only set the status text.
                    UpdateProgress("Gathering files, please wait", -1, -1, -1, -1);
                    break;
                case ISOCreator.ISOStatus.FINISHED_STAGING:
                    initSize = false;
                    UpdateIsoSize();
                    DisplayFiles();
                    UpdateDisplay();
                    ShowTaskRunning(false);
                    Unbind();
                    break;
                case ISOCreator.ISOStatus.SAVING:
                    ShowTaskRunning(true);
                    break;
                case ISOCreator.ISOStatus.FINISHED_SAVING:
                    ShowTaskRunning(false);
                    if (!creator.IsStopped)
                    {
                        RunOnUiThread(new Java.Lang.Runnable(() =>
                        {
                            Toast.MakeText(this, GetString(Resource.String.SAVE_OK), ToastLength.Short).Show();
                        }));
                    }
                    else
                    {
                        RunOnUiThread(new Java.Lang.Runnable(() =>
                        {
                            Toast.MakeText(this, GetString(Resource.String.SAVE_CANCELLED), ToastLength.Short).Show();
                        }));
                    }

                    if (creator.androidFile.Exists() && !creator.IsStopped)
                    {
                        RenameFile();
                        OnOpenISO(creator.androidFile);
                    }
                    Unbind();
                    break;
                case ISOCreator.ISOStatus.IMPORTING:
                    ShowTaskRunning(true);
                    break;
                case ISOCreator.ISOStatus.FINISHED_IMPORTING:
                    ShowTaskRunning(false);
                    Unbind();
                    break;
            }
        };
    }

    // The disk is closed in both branches before the rename. When overwrite was confirmed, the
    // existing file of that name in the output folder is also deleted first.
    private void RenameFile()
    {
        if (overwrite)
        {
            // The existing child is looked up before the disk is closed. It may be null, and then
            // nothing is deleted.
            var f = creator.OutputDir.GetChild(disk.Filename);
            disk.Close();
            f?.Delete();
        }
        else
        {
            disk.Close();
        }
        // The file the creator wrote takes the chosen name. Without overwrite, the export went
        // ahead only because no file of that name existed in the output folder.
        creator.androidFile.RenameTo(disk.Filename);
    }

    // Bound is cleared here because Android calls OnServiceDisconnected only when a connection is
    // lost, not on a deliberate unbind. Without this, the next operation would run on a stale
    // Bound value.
    private void Unbind()
    {
        UnbindService(connection);
        connection.Bound = false;
    }

    // Each bar is updated only when both of its inputs are zero or more, so -1 means leave it. For
    // example, position 512 and length 2048 give 512/2048*100 = 25 percent. The status text is set
    // on every call.
    private void UpdateProgress(string filename, long position = -1, long length = -1, int filesProcessed = -1, int totalFiles = -1)
    {
        if (position >= 0 && length >= 0)
        {
            int fileProgress = (int)((float)position / length * 100);
            RunOnUiThread(new Java.Lang.Runnable(() =>
            {
                FileProgress.Progress = fileProgress;
            }));
        }

        if (filesProcessed >= 0 && totalFiles >= 0)
        {
            int filesProgress = (int)((float)filesProcessed / totalFiles * 100);
            RunOnUiThread(new Java.Lang.Runnable(() =>
            {
                FilesProgress.Progress = filesProgress;
            }));
        }

        RunOnUiThread(new Java.Lang.Runnable(() =>
        {
            StatusText.Text = filename;
        }));
    }

    // The dialog text is the license header followed by the raw LICENSE text. OK records the first
    // launch and, on the non-forced first-launch path, moves on to the privacy policy. Exit
    // finishes the activity.
    bool ShowLicense(bool forceShow)
    {
        return AppLicense.ShowLicense(this,
            AppLicense.GetLicenseHeader(this) + AppLicense.GetLicenseText(this, Resource.Raw.LICENSE), forceShow,
            GetString(Resource.String.OK),
            (object sender, DialogClickEventArgs args) =>
            {
                AppLicense.SetFirstLaunch(this);
                if (!forceShow)
                    ShowPrivacyPolicy(false);
            },
            GetString(Resource.String.EXIT_APP),
            (object sender, DialogClickEventArgs args) =>
            {
                Finish();
            }
        );

    }

    // Always shown, with a single close button that has no handler.
    bool ShowOpenSourceLicense()
    {
        return AppLicense.ShowLicense(this,
            AppLicense.GetLicenseText(this, Resource.Raw.OPEN_SOURCE_LICENSES), true,
            GetString(Resource.String.LICENSE_CLOSE),
            null,
            null
        );

    }


    // OK records the first launch. On the non-forced first-launch path it then sets up ads and
    // shows help. On both paths it then asks for the notification permission. Exit finishes the
    // activity.
    void ShowPrivacyPolicy(bool forceShow)
    {
        AppPrivacy.ShowPrivacyPolicy(this, forceShow,
            GetString(Resource.String.OK),
            (object sender, DialogClickEventArgs args) =>
            {
                AppPrivacy.SetFirstLaunch(this);
                if (!forceShow)
                {
                    SetupAds();
                    Help();
                }
                CheckNotificationPermissions(this);
            },
            GetString(Resource.String.EXIT_APP),
            (object sender, DialogClickEventArgs args) =>
            {
                Finish();
            }
        );

    }

    // The banner is built only on the first call with Config.EnableAds set, using the test unit id
    // when Config.EnableAdsTest is on. Every other call sets the layout to Gone.
    private void SetupAds()
    {
        if (Config.EnableAds && !adsSetup)
        {
            adsSetup = true;
            global::Android.Gms.Ads.MobileAds.Initialize(this);
            global::Android.Gms.Ads.AdView adView = new global::Android.Gms.Ads.AdView(this);
            adView.AdSize = global::Android.Gms.Ads.AdSize.Banner;
            if (Config.EnableAdsTest)
                adView.AdUnitId = Config.AdUnitIdTest;
            else
                adView.AdUnitId = Config.AdUnitId;

            AdViewLayout.AddView(adView);
            AdViewLayout.Visibility = ViewStates.Visible;
            // Start loading the ad in the background.
            var adRequest = new global::Android.Gms.Ads.AdRequest.Builder().Build();
            adView.LoadAd(adRequest);
        }
        else
        {
            AdViewLayout.Visibility = ViewStates.Gone;
        }
    }

    private void SetupToolbar()
    {
        SupportActionBar.SetLogo(Resource.Drawable.ic_disk_black_24dp);
        SupportActionBar.SetDisplayUseLogoEnabled(true);
        SupportActionBar.SetDisplayShowHomeEnabled(true);
        SupportActionBar.Title = GetString(Resource.String.AppName);
    }

    // Both bars go back to 0 on start and on stop, and the status text is cleared only on stop.
    public void ShowTaskRunning(bool value)
    {
        RunOnUiThread(new Java.Lang.Runnable(() =>
        {
            FileProgress.Progress = 0;
            FilesProgress.Progress = 0;
            StatusControlLayout.Visibility = value ? ViewStates.Visible : ViewStates.Gone;
            if (!value)
            {
                StatusText.Text = "";
            }
        }));
    }

    // A null entry is ignored. The entry is deleted from the model and from the shown list, the
    // layout is applied again, and initSize is cleared so the size is rescanned.
    private void Remove(ISOFile ifile)
    {
        if (ifile == null)
        {
            return;
        }
        CurrDir.Delete(ifile);
        if (fileItemList.Contains(ifile))
        {
            fileItemList.Remove(ifile);
        }
        UpdateListView();
        initSize = false;
        UpdateIsoSize();
    }
    // Only notifies the adapter, so a renamed entry keeps its place until the next DisplayFiles
    // sorts the list again.
    private void PromptRename(ISOFile ifile)
    {
        ActivityCommon.PromptText(this, GetString(Resource.String.RENAME_TITLE), ifile.GetFormattedName(), (string filename) =>
        {
            ifile.Rename(filename);
            UpdateDisplay();
        });
    }

    // The folder is added to the current directory, and DisplayFiles reloads and sorts the list so
    // the folder shows up among the other directories.
    private void PromptNewFolder()
    {
        ActivityCommon.PromptText(this, GetString(Resource.String.NEW_FOLDER_TITLE), "New Folder", (string filename) =>
        {
            ISOFile folder = new ISOFile(null, filename, true);
            CurrDir.Add(folder);
            DisplayFiles();
        });

    }

    private void UpdateDisplay()
    {
        RunOnUiThread(new Java.Lang.Runnable(() =>
        {
            adapter.NotifyDataSetChanged();
        }));

    }

    // The empty check looks at fileItemList, which holds only the current directory's children.
    // The chosen folder comes back under RequestExportFolder, and OnActivityResult stores it and
    // then asks for the file name.
    private void PromptExport()
    {
        if (fileItemList.Count == 0)
        {
            Toast.MakeText(this, GetString(Resource.String.EMPTY_ISO), ToastLength.Long).Show();
            return;
        }
        Toast.MakeText(this, GetString(Resource.String.EXPORT_ISO_FIRST), ToastLength.Long).Show();
        AndroidFileChooser.PromptSAFOpenDocument(this, true,
                            ISOSettings.getInstance().GetExportLastDir(), AndroidFileChooser.RequestExportFolder);
    }

    // The name is normalised as follows. "backup" becomes Filename "backup.iso", and if there is
    // no volume label the label becomes "backup". The suffix check is case-sensitive, so "a.ISO"
    // becomes "a.ISO.iso". A label longer than 12 characters is cut, so "MyHolidayPhotos2" becomes
    // "MyHolidayPho". The creator writes "disk.dat" into the output folder read back from
    // settings, and RenameFile later gives it the final name.
    private void PromptExportFilename()
    {
        ActivityCommon.PromptText(this, GetString(Resource.String.ENTER_ISO_NAME), disk.Filename, (string filename) =>
        {
            disk.Filename = filename;
            if (!disk.Filename.EndsWith(".iso"))
                disk.Filename += ".iso";
            if (disk.VolumeLabel == null)
                disk.VolumeLabel = filename;
            if (disk.VolumeLabel.Length > 12)
                disk.VolumeLabel = disk.VolumeLabel.Substring(0, 12);
            creator.Filename = "disk.dat";

            global::Android.Net.Uri uri = global::Android.Net.Uri.Parse(ISOSettings.getInstance().GetExportLastDir());
            DocumentFile df = DocumentFile.FromTreeUri(this, uri);
            creator.OutputDir = new AndroidFile(df);

            IFile filePtr = creator.OutputDir.GetChild(disk.Filename);
            overwrite = false;
            // When a file with the target name exists, the export waits for the dialog. NO leaves
            // overwrite false and exports nothing, and YES sets overwrite before exporting.
            if (filePtr != null && filePtr.Exists())
            {
                ActivityCommon.PromptDialog(this,
                GetString(Resource.String.SAVE_ISO), GetString(Resource.String.FILE_EXISTS),
                GetString(Resource.String.NO),
                (object s, DialogClickEventArgs e) =>
                {
                    overwrite = false; //file handle is deleted on thread so have to track
                                       //if export is not confirmed.
                },
                GetString(Resource.String.YES),
                (object s, DialogClickEventArgs e) =>
                {
                    overwrite = true;
                    TryExportImage();
                });
                return;
            }
            TryExportImage();
        });
    }

    // Removes only the current directory's children and then reloads the list.
    private void RemoveAll()
    {
        foreach (ISOFile ifile in CurrDir.Children)
        {
            CurrDir.Delete(ifile);
        }
        DisplayFiles();
    }

    // Stops any running creator or extractor work before finishing.
    private void Exit()
    {
        if (creator != null)
            creator.Stop();

        if (extractor != null)
            extractor.Stop();
        Finish();
    }

    private void Help()
    {
        ActivityCommon.PromptDialog(this, GetString(Resource.String.AppName),
            GetString(Resource.String.HELP_TEXT), GetString(Resource.String.LICENSE_CLOSE), null, null, null);
    }

    private void StartSettings()
    {
        StartActivity(new global::Android.Content.Intent(this, typeof(SettingsActivity)));
    }

    private void PromptImport()
    {
        ActivityCommon.PromptImport(this);
    }

    // The POST_NOTIFICATIONS permission is requested at runtime only on API 33 (Tiramisu) and
    // above, and only while it has not been granted. It is called after the privacy dialog and at
    // the start of every OnActivityResult.
    public static void CheckNotificationPermissions(Activity activity)
    {

        if (global::Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu && AndroidX.Core.Content.PermissionChecker.CheckSelfPermission(activity, global::Android.Manifest.Permission.PostNotifications) != (int)Permission.Granted)
        {
            if (AndroidX.Core.App.ActivityCompat.ShouldShowRequestPermissionRationale(activity,
                global::Android.Manifest.Permission.PostNotifications))
            {

            }

            AndroidX.Core.App.ActivityCompat.RequestPermissions(
            activity, new[] { global::Android.Manifest.Permission.PostNotifications },
            REQUEST_PERMISSION);
        }
    }

    // Dispatches chooser results by request code, and null data (a cancelled chooser) returns
    // early. For import and extract the inputs go into fields first. Then the work either starts
    // at once when the service is bound, or a PendingAction is set and BindService with AutoCreate
    // is called, and ServiceBound finishes the job.
    protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
    {
        CheckNotificationPermissions(this);
        if (requestCode == AndroidFileChooser.RequestOpenISO)
        {

            if (data == null)
            {
                return;
            }

            try
            {
                AndroidFile[] files = AndroidFileChooser.GetFilesFromIntent(this, data);
                // Only the first chosen file is opened.
                OnOpenISO(files[0]);
            }
            catch (System.Exception e)
            {
                e.PrintStackTrace();
                Toast.MakeText(this, GetString(Resource.String.FILE_OPEN_ERROR), ToastLength.Short).Show();
            }
        }
        if (requestCode == AndroidFileChooser.RequestExtractISO)
        {
            if (data == null)
            {
                return;
            }

            try
            {
                AndroidFile[] files = AndroidFileChooser.GetFilesFromIntent(this, data, true);
                this.extractDir = files[0];

                if (connection.Bound)
                {
                    OnExtractISO(extractDir, fileToExtract);
                }
                else
                {
                    global::Android.Content.Intent intent = new global::Android.Content.Intent(this, typeof(ISOCraftService));
                    connection.Action = ServiceConnection.PendingAction.ExtractImage;
                    BindService(intent, connection,
                        Bind.AutoCreate);
                }
            }
            catch (System.Exception e)
            {
                e.PrintStackTrace();
                Toast.MakeText(this, GetString(Resource.String.DIR_OPEN_ERROR), ToastLength.Short).Show();
            }
        }

        else if (requestCode == AndroidFileChooser.RequestImportFiles)
        {

            if (data == null)
            {
                return;
            }
            // Reset before the read, so a failure in GetFilesFromIntent leaves an empty array
            // rather than an earlier selection.
            filesToImport = new AndroidFile[] { };
            try
            {
                filesToImport = AndroidFileChooser.GetFilesFromIntent(this, data);


                if (connection.Bound)
                {
                    importFiles(creator, filesToImport);
                }
                else
                {
                    global::Android.Content.Intent intent = new global::Android.Content.Intent(this, typeof(ISOCraftService));
                    connection.Action = ServiceConnection.PendingAction.ImportFiles;
                    BindService(intent, connection,
                        Bind.AutoCreate);
                }
                // The first file's URI is stored as the last import location, after the import or
                // bind has been started.
                if (filesToImport.Length > 0)
                {
                    ISOSettings.getInstance().SetImportLastFile(
                    filesToImport[0].documentFile.Uri.ToString());
                }
            }
            catch (System.Exception e)
            {
                e.PrintStackTrace();
                Toast.MakeText(this, GetString(Resource.String.IMPORT_ERROR), ToastLength.Long).Show();
            }
        }
        else if (requestCode == AndroidFileChooser.RequestExportFolder)
        {
            if (data != null)
            {
                // The chosen folder is saved to settings before PromptExportFilename, because that
                // prompt reads the output folder back from there.
                DocumentFile exportDir = ActivityCommon.GetOutputDir(this, data);
                if (exportDir != null)
                {
                    ISOSettings.getInstance().SetExportLastDir(
                        exportDir.Uri.ToString());
                }
                if (exportDir != null)
                {
                    PromptExportFilename();
                }
            }
        }

        else if (requestCode == AndroidFileChooser.RequestImportFolder)
        {
            if (data != null)
            {
                importDir = ActivityCommon.GetOutputDir(this, data);

                if (importDir != null)
                    ISOSettings.getInstance().SetImportLastFile(
                    importDir.Uri.ToString());

                if (connection.Bound)
                {
                    importFiles(creator, new AndroidFile[] { new AndroidFile(importDir) });
                }
                else
                {
                    global::Android.Content.Intent intent = new global::Android.Content.Intent(this, typeof(ISOCraftService));
                    connection.Action = ServiceConnection.PendingAction.ImportFolder;
                    BindService(intent, connection,
                        Bind.AutoCreate);
                }
            }
        }

    }

    // Staging and writing both report against one total, read from disk.TotalFiles on the first
    // event of either kind and cached in totalFiles. If the service's ExportImage returns false,
    // the still-processing toast is shown.
    private void ExportImage()
    {
        int? totalFiles = null;

        UpdateProgress("", 0, 0, 0, 0);

        creator.OnStagingFileProgressChangeListener += (object sender, ISOCreator.EventFileProgressArgs e) =>
        {
            string name = "Staging: " + e.ISOFile.GetFormattedName();
            long current = e.Position;
            long total = e.Length;
            int fp = creator.FilesStaged;
            int ft = totalFiles ?? (totalFiles = disk.TotalFiles).Value;
            UpdateProgress(name, current, total, fp, ft);
        };


        creator.OnExportFileProgressChangeListener += (object sender, ISOCreator.EventFileProgressArgs e) =>
        {
            string name = "Writing: " + e.ISOFile.GetFormattedName();
            long current = e.Position;
            long total = e.Length;
            int fp = creator.FilesExported;
            int ft = totalFiles ?? (totalFiles = disk.TotalFiles).Value;
            UpdateProgress(name, current, total, fp, ft);
        };

        if (!connection.Service.ExportImage(creator))
        {
            notifyOperationRunning();
        }

    }

    // Exports at once when bound; otherwise binds with the ExportImage pending action and lets
    // ServiceBound call ExportImage.
    private void TryExportImage()
    {
        if (connection.Bound)
        {
            ExportImage();
        }
        else
        {
            global::Android.Content.Intent intent = new global::Android.Content.Intent(this, typeof(ISOCraftService));
            connection.Action = ServiceConnection.PendingAction.ExportImage;
            BindService(intent, connection,
                Bind.AutoCreate);
        }
    }

    // The creator parameter and the filesToImport local shadow the fields of the same names. The
    // handler is stored in importProgress so the next call can remove it. Files are imported into
    // the directory that is current when this is called.
    private void importFiles(ISOCreator creator, AndroidFile[] files)
    {
        int? filesToImport = null;

        UpdateProgress("", 0, 0, 0, 0);
        creator.OnImportFileProgressChangeListener -= importProgress;
        creator.OnImportFileProgressChangeListener += importProgress = (object sender, ISOCreator.EventFileProgressArgs e) =>
        {
            string name = "Importing: " + e.ISOFile.GetFormattedName();
            long current = e.Position;
            long total = e.Length;
            int fp = creator.FilesImported;
            int ft = filesToImport ?? (filesToImport = creator.FilesToImport).Value;
            UpdateProgress(name, current, total, fp, ft);
        };

        if (!connection.Service.ImportFiles(creator, files, CurrDir))
        {
            notifyOperationRunning();
        }

    }

    private void notifyOperationRunning()
    {
        RunOnUiThread(new Java.Lang.Runnable(() =>
        {
            Toast.MakeText(this, GetString(Resource.String.STILL_PROCESSING), ToastLength.Long).Show();
        }));
    }

    // Raised by the connection after OnServiceConnected, carrying the action set before binding.
    // The import and extract inputs are read from the fields set in OnActivityResult and
    // ExtractISO.
    private void ServiceBound(object sender, ServiceConnection.PendingAction action)
    {
        if (!connection.Bound)
        {
            return;
        }

        switch (action)
        {
            case ServiceConnection.PendingAction.ExportImage:
                ExportImage();
                break;
            case ServiceConnection.PendingAction.ImportFolder:
                importFiles(creator, new AndroidFile[] { new AndroidFile(importDir) });
                break;
            case ServiceConnection.PendingAction.ImportFiles:
                importFiles(creator, filesToImport);
                break;
            case ServiceConnection.PendingAction.ExtractImage:
                OnExtractISO(extractDir, fileToExtract);
                break;
        }
    }

    private void ServiceClosed(object sender, EventArgs e)
    {
    }

    // Finds all views and hides the status area. The list is registered for context menus, and
    // SetupAdapter runs last because it needs gridList.
    private void SetupControls()
    {
        //Progress
        FileProgress = FindViewById<ProgressBar>(Resource.Id.fileProgress);
        FilesProgress = FindViewById<ProgressBar>(Resource.Id.totalProgress);
        StatusText = FindViewById<TextView>(Resource.Id.statusText);
        //Cancel
        CancelButton = FindViewById<ImageButton>(Resource.Id.cancelButton);
        CancelButton.Click += CancelJobs;
        //Status
        StatusControlLayout = FindViewById(Resource.Id.statusLayout);
        StatusControlLayout.Visibility = ViewStates.Gone;

        ISOVirtualPath = FindViewById<TextView>(Resource.Id.isoVirtualPath);
        ISOSize = FindViewById<TextView>(Resource.Id.isoSize);


        AdViewLayout = FindViewById<LinearLayout>(Resource.Id.adViewLayout);

        gridList = FindViewById<RecyclerView>(Resource.Id.list);
        RegisterForContextMenu(gridList);

        SetupAdapter();
    }

    // The adapter gets the shared fileItemList and calls Selected when an entry is chosen.
    // UpdateListView then sets the layout for the current view mode.
    private void SetupAdapter()
    {

        adapter = new FileAdapter(this, fileItemList, (int pos) => { return Selected(pos); });
        gridList.SetAdapter(adapter);
        UpdateListView();
    }

    // List mode uses one column with main_item, and Grid mode uses four columns with
    // main_item_grid. A new GridLayoutManager is installed on each call.
    public void UpdateListView()
    {

        int columns = 1;
        if (viewMode == ViewMode.List)
        {
            adapter.SetItemLayout(Resource.Layout.main_item);

        }
        else if (viewMode == ViewMode.Grid)
        {
            columns = 4;
            adapter.SetItemLayout(Resource.Layout.main_item_grid);

        }
        GridLayoutManager glm = new GridLayoutManager(this, columns, GridLayoutManager.Vertical, false);
        gridList.SetLayoutManager(glm);

    }

    // Stopping sets IsStopped, which the FINISHED_* handlers read to pick the cancelled toast over
    // the success toast.
    private void CancelJobs(object sender, EventArgs e)
    {
        RunOnUiThread(new Java.Lang.Runnable(() =>
        {
            Toast.MakeText(this, GetString(Resource.String.CANCELLING), ToastLength.Short).Show();
        }));
        creator.Stop();
        if (extractor != null)
            extractor.Stop();
    }

    private void ToggleView()
    {
        if (viewMode == ViewMode.List)
        {
            viewMode = ViewMode.Grid;
        }
        else
        {
            viewMode = ViewMode.List;
        }

        UpdateListView();
    }

    // The children are read on a background task, and the list is rebuilt on the UI thread. The
    // adapter is told once after the clear and once after the refill and sort, and then the path
    // label is updated. If the adapter is null the list is left empty. A failure shows the
    // directory error toast.
    private void DisplayFiles()
    {
        Task.Run(() =>
        {

            try
            {
                List<ISOFile> files = CurrDir.Children;
                RunOnUiThread(new Java.Lang.Runnable(() =>
                {
                    fileItemList.Clear();
                    if (adapter != null)
                    {
                        adapter.NotifyDataSetChanged();
                        foreach (ISOFile ifile in files)
                        {
                            fileItemList.Add(ifile);
                        }
                        SortItemList();
                        adapter.NotifyDataSetChanged();
                        UpdateVirtualPath();
                    }
                }));
            }
            catch (System.Exception e)
            {
                e.PrintStackTrace();
                RunOnUiThread(new Java.Lang.Runnable(() =>
                {
                    Toast.MakeText(this, GetString(Resource.String.DIR_OPEN_ERROR), ToastLength.Long).Show();
                }));
            }
        });
    }

    // Shows the disk's total size formatted by ByteUtils, or a blank label when the size is zero
    // or less.
    private void UpdateIsoTotalSize()
    {
        long totalSize = disk.GetISOTotalSize();
        RunOnUiThread(new System.Action(() =>
        {
            if (totalSize > 0)
            {
                ISOSize.Text = ByteUtils.GetBytes(totalSize);
            }
            else
            {
                ISOSize.Text = "";
            }
        }));

    }

    // Returns at once when the size is already known. Otherwise it cancels any older scan and
    // starts a new one with its own token, which is also passed to Task.Run so a scan cancelled
    // before it starts never runs. A cancelled scan ends in the empty catch.
    private void UpdateIsoSize()
    {
        if (initSize)
        {
            return;
        }

        if (tokenSource != null)
        {
            tokenSource.Cancel();
        }
        CancellationTokenSource source = tokenSource = new CancellationTokenSource();
        CancellationToken ct = source.Token;

        Task.Run(() =>
        {
            try
            {
                // Captured by the callback. The label is updated only when the whole-megabyte
                // count changes. For example, 3,145,727 bytes is 2 MB after integer division and
                // 3,145,728 bytes is 3 MB, so stepping between them updates the label.
                long previousSize = 0;
                long totalSize = disk.GetISOSize(disk.RootDir, ct,
                    (long totalSize) =>
                    {
                        if (totalSize / 1024 / 1024 != previousSize / 1024 / 1024)
                        {
                            updateSize(totalSize);
                        }
                        previousSize = totalSize;
                    }
                );

                // These are reached only when the scan is not cancelled and no newer scan has
                // started, so a cancelled scan leaves initSize false and the next call scans again.
                if (Interlocked.CompareExchange(ref tokenSource, null, source) != source)
                    return;
                initSize = true;
                updateSize(totalSize);
            }
            catch (System.OperationCanceledException)
            {

            }
        }, ct);
    }

    // Same formatting as UpdateIsoTotalSize, posted to the UI thread. Zero or less shows an empty
    // label.
    public void updateSize(long totalSize)
    {
        RunOnUiThread(new System.Action(() =>
        {
            if (totalSize > 0)
            {
                ISOSize.Text = ByteUtils.GetBytes(totalSize);
            }
            else
            {
                ISOSize.Text = "";
            }
        }));


    }

    // A directory is opened and true is returned; a file returns false.
    protected bool Selected(int position)
    {
        ISOFile selectedFile = fileItemList[position];
        if (selectedFile.IsDirectory)
        {
            ShowDir(selectedFile);
            return true;
        }
        return false;
    }

    private void ShowDir(ISOFile selectedFile)
    {
        this.CurrDir = selectedFile;
        DisplayFiles();
    }

    // Walks the Parent chain from CurrDir to the root, inserting each name at the front. A
    // separator goes before each name except the root's. For CurrDir B inside A inside the root,
    // the text is "ROOT:", then the root's formatted name joined directly to "A\B".
    private void UpdateVirtualPath()
    {
        Java.Lang.StringBuilder path = new Java.Lang.StringBuilder();
        for (ISOFile ifile = CurrDir; ifile != null; ifile = ifile.Parent)
        {
            if (path.ToString() != "" && ifile != disk.RootDir)
            {
                path.Insert(0, @"\");
            }
            path.Insert(0, ifile.GetFormattedName());
        }
        RunOnUiThread(new Java.Lang.Runnable(() =>
        {
            ISOVirtualPath.Text = "ROOT:" + path;
        }));
    }

    // Directories come before files, and within each group entries are ordered by Name with
    // string.CompareTo. For example, file b, folder z and file a sort as z, a, b.
    private void SortItemList()
    {
        fileItemList.Sort((c1, c2) =>
        {
            if (c2.IsDirectory && !c1.IsDirectory)
            {
                return 1;
            }
            else if (c1.IsDirectory && !c2.IsDirectory)
            {
                return -1;
            }
            else
            {
                return c1.Name.CompareTo(c2.Name);
            }
        });
    }

    [System.Obsolete]
    public override void OnBackPressed()
    {
        // Back moves up one directory until the root is reached; at the root it asks before
        // finishing. The finishing button uses the LICENSE_CLOSE string.
        if (disk != null && CurrDir != null && CurrDir != disk.RootDir)
        {
            ShowDir(CurrDir.Parent);
        }
        else
        {
            ActivityCommon.PromptDialog(this,
            GetString(Resource.String.AppName), GetString(Resource.String.EXIT_DIALOG),
            GetString(Resource.String.LICENSE_CLOSE),
            (object sender, DialogClickEventArgs e) =>
            {
                this.Finish();
            },
            GetString(Resource.String.NO), null);

        }
    }

    // Defines a Service Connection Receiver class to handle communication with the service.    
    private class ServiceConnection
        : Java.Lang.Object, IServiceConnection
    {
        /// <summary>
        /// Plain delegate fields rather than events. OnServiceConnected invokes OnServiceBound with
        /// the pending Action.
        /// </summary>
        public EventHandler<PendingAction> OnServiceBound;
        public EventHandler OnServiceClosed;
        /// <summary>
        /// Set from the binder on connect; it is only meant to be used while Bound is true.
        /// </summary>
        public ISOCraftService Service { get; set; }

        /// <summary>
        /// DefaultValue is metadata only. An unassigned Action holds the enum's zero value,
        /// ImportFiles, and each bind in the activity sets Action first.
        /// </summary>
        [DefaultValue(PendingAction.None)]
        public PendingAction Action { get; set; }
        [DefaultValue(false)]
        public bool Bound { get; set; }

        /// <summary>
        /// The binder is cast to ISOCraftBinder to reach the service object. Bound is set before
        /// the handler runs because ServiceBound returns early when Bound is false.
        /// </summary>
        void IServiceConnection.OnServiceConnected(ComponentName name, IBinder service)
        {
            ISOCraftBinder imageBinder = (ISOCraftBinder)service;
            Service = imageBinder.GetService();
            Bound = true;
            if (OnServiceBound != null)
            {
                OnServiceBound(this, Action);
            }

        }

        /// <summary>
        /// Clears Bound so the next operation binds again, then raises OnServiceClosed.
        /// </summary>
        void IServiceConnection.OnServiceDisconnected(ComponentName name)
        {
            Bound = false;
            if (OnServiceClosed != null)
            {
                OnServiceClosed(this, null);
            }
        }

        /// <summary>
        /// The operation to replay once the bind completes. The members are ImportFiles,
        /// ImportFolder, ExportImage, ExtractImage and None.
        /// </summary>
        public enum PendingAction
        {
            ImportFiles,
            ImportFolder,
            ExportImage,
            ExtractImage,
            None
        }

    }



}
