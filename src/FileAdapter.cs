/*
 * Binds a list of ISOFile entries into RecyclerView rows. Name and extension are set at once;
 * size, date and thumbnails are loaded on a four-thread pool. Each bind pushes a ThumbnailTask
 * onto the front of a deque and submits one job, which takes the newest task and posts its results
 * back through RunOnUiThread. The thumbnail view's Tag holds the file path, and results are
 * applied only while the Tag still matches, because a recycled row may have been rebound. A static
 * path-to-bitmap cache, shared by every adapter instance, is emptied as a whole once its tracked
 * byte total passes the limit.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using ISOCraft.Android.Image;
using ISOCraft.Android.Src.Settings;
using ISOCraft.Android.Utils;
using ISOCraft.Model;
using ISOCraft.Utils;
using Java.Lang;
using Java.Util.Concurrent;

namespace ISOCraft.Android.Main
{
	internal class FileAdapter : RecyclerView.Adapter
	{

		/// <summary>
		/// 1024 * 1024 * 100 = 104,857,600 bytes, compared against the running sum of bitmap
		/// AllocationByteCount values in cacheSize.
		/// </summary>
		private const int MAX_CACHE_SIZE = 1024 * 1024 * 100; // 100 mb


		private static readonly string TAG = typeof(FileAdapter).Name;

		private List<ISOFile> items;
		private LayoutInflater inflater;
		/// <summary>
		/// A null value marks a file already checked that has no thumbnail, so binding it again
		/// skips background decoding.
		/// </summary>
		private static ConcurrentDictionary<string, global::Android.Graphics.Bitmap> cache = new ConcurrentDictionary<string, global::Android.Graphics.Bitmap>();
		private IExecutorService executor = Executors.NewFixedThreadPool(4);
		/// <summary>
		/// Newest requests go to the front and the oldest are trimmed from the back, so visible
		/// rows are served first.
		/// </summary>
		private LinkedBlockingDeque thumbnailTasks = new LinkedBlockingDeque();
		private Func<int, bool>? itemClicked;
		private Activity activity;
		/// <summary>
		/// Set by the click and long-click handlers just before the context menu opens, and read
		/// through GetPosition.
		/// </summary>
		private int lastPositionPressed = 0;
		/// <summary>
		/// Changed with Interlocked.Add on pool threads; set back to zero only by ResetCache and
		/// ClearCache.
		/// </summary>
		private static int cacheSize = 0;
		private int itemLayout;

		/// <summary>
		/// Carries one bind's row, file and path from the UI thread to a pool job.
		/// </summary>
		private class ThumbnailTask : Java.Lang.Object
		{

			public ViewHolder viewHolder;
			public ISOFile file;
			public string tag;
			public bool hasCache;

			public ThumbnailTask(ViewHolder viewHolder, ISOFile file, string tag, bool hasCache)
			{
				this.viewHolder = viewHolder;
				this.file = file;
				this.tag = tag;
				this.hasCache = hasCache;
			}
		}



		public FileAdapter(Activity activity, List<ISOFile> items, Func<int, bool> itemClicked)
		{
			this.items = items;
			this.inflater = LayoutInflater.From(activity);
			this.itemClicked = itemClicked;
			this.activity = activity;
		}

		public void SetItemLayout(int itemLayout)
		{
			this.itemLayout = itemLayout;
		}

		public override int ItemCount
		{
			get { return items.Count; }
		}



		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{

			ViewHolder? viewHolder = holder as ViewHolder;

			ISOFile file = null;
			string? tag = null;
			bool hasCache = false;

			try
			{
				file = items[position];

				string filename = file.GetFormattedName();
				string extension = FileUtils.GetExtensionFromFileName(filename).ToLower();

				// Only extensions up to three characters get a badge: "png" shows "png", while
				// "jpeg" leaves it blank.
				if (extension.Length <= 3)
				{
					viewHolder.extension.Text = extension;

				}
				else
				{
					viewHolder.extension.Text = "";
				}

				viewHolder.filename.Text = filename;
				// Clears stale values from a recycled row; UpdateAttributes fills them in later.
				viewHolder.size.Text = "";
				viewHolder.date.Text = "";

				tag = file.Path;

				viewHolder.thumbnail.Tag = tag;



				if (!file.IsDirectory)
				{

					// Drops the previous row's bitmap so it does not show under the placeholder
					// icon.
					viewHolder.thumbnail.SetImageBitmap(null);


				}
				else
				{ // is a directory

					viewHolder.thumbnail.SetImageResource(Resource.Drawable.folder);
					viewHolder.thumbnail.SetColorFilter(null);



				}


				if (!file.IsDirectory)
				{ // if this file is not a directory


					UpdateFileIcon(viewHolder, extension);  // set icon while loading


					// True whenever the path has a cache entry, including a null one; then no
					// thumbnail is decoded for this bind.
					hasCache = UpdateIconFromCache(viewHolder, tag, extension);


				}



			}
			catch (System.Exception e)
			{

				e.PrintStackTrace();
			}




			// Queued even if binding threw, so the task may carry a null file or tag.
			thumbnailTasks.AddFirst(new ThumbnailTask(viewHolder, file, tag, hasCache));

			// While scrolling fast, requests beyond the 15 newest are dropped; rows bound again
			// get fresh tasks.
			while (thumbnailTasks.Size() > 15)
			{

				thumbnailTasks.RemoveLast();
			}





			// A job is not tied to this bind's task: it takes whichever task is newest when it
			// runs, and does nothing if the deque is empty.
			executor.Submit(new Runnable(() =>
			{



				try
				{


					if (thumbnailTasks.Size() > 0)
					{

						ThumbnailTask task = (ThumbnailTask)thumbnailTasks.RemoveFirst();


						UpdateAttributes(task.viewHolder, task.file, task.tag);


						if (!task.hasCache)
						{

							if (task.tag != null && !task.file.IsDirectory)
							{

								UpdateThumbnail(task.viewHolder, task.file, task.tag);

							}
						}

					}



				}
				catch (System.Exception e)
				{

					e.PrintStackTrace();

				}





			}));

		}

		private void UpdateAttributes(ViewHolder viewHolder, ISOFile file, string tag)
		{


			// Runs on a pool thread, so file-system reads stay off the UI thread.
			string date = Android.Utils.DateUtils.GetDate(file.LastModified());


			string? size = null;

			if (!file.IsDirectory)
			{
				size = Android.Utils.ByteUtils.GetBytes(file.Length(), 2);
			}
			else
			{
				// For directories, e.g. a folder with 12 children shows "12 items".
				size = file.Children.Count + " items";
			}


			activity.RunOnUiThread(() =>
			{



				// Skips the update if the row now shows a different path.
				if (((string)viewHolder.thumbnail.Tag) == tag)
				{
					viewHolder.date.Text = date;

					viewHolder.size.Text = size;
				}


			});


		}

		private bool UpdateIconFromCache(ViewHolder viewHolder, string tag, string ext)
		{

			// A cached null gives the tinted generic icon; a cached bitmap is shown directly.
			if (cache.ContainsKey(tag))
			{

				if (cache[tag] == null)
				{
					UpdateFileIcon(viewHolder, ext);
				}
				else
				{
					UpdateThumbnailIcon(viewHolder, cache[tag]);
				}




				return true;

			}

			return false;

		}

		private void UpdateThumbnailIcon(ViewHolder viewHolder, global::Android.Graphics.Bitmap bitmap)
		{



			viewHolder.thumbnail.SetImageBitmap(bitmap);
			viewHolder.thumbnail.SetColorFilter(null);
			// A real thumbnail hides the extension badge; UpdateFileIcon makes it visible again.
			viewHolder.extension.Visibility = ViewStates.Gone;
			viewHolder.extension.Text = "";
		}

		private void UpdateFileIcon(ViewHolder viewHolder, string extension)
		{

			viewHolder.thumbnail.SetImageResource(Resource.Drawable.file);
			global::Android.Graphics.Color color = GetFileColorFromExtension(extension);
			// Multiply tints the generic file drawable with the color for this extension.
			viewHolder.thumbnail.SetColorFilter(color, global::Android.Graphics.PorterDuff.Mode.Multiply);
			viewHolder.extension.Visibility = ViewStates.Visible;
		}

		private global::Android.Graphics.Color GetFileColorFromExtension(string extension)
		{

			// The first three bytes of the MD5 of the extension, as hex, form RRGGBB, so an
			// extension always gets the same tint: a hash starting 1A 2B 3C gives #1A2B3C.
			MD5 md5 = MD5.Create();
			byte[] strBytes = Encoding.UTF8.GetBytes(extension);
			byte[] hash = md5.ComputeHash(strBytes);

			System.Text.StringBuilder? builder = new System.Text.StringBuilder();

			for (int i = 0; i < hash.Length; ++i)
			{
				builder.Append(hash[i].ToString("X2"));
			}

			return global::Android.Graphics.Color.ParseColor("#" + builder.ToString().Substring(0, 6));
		}

		private void UpdateThumbnail(ViewHolder viewHolder, ISOFile file, string tag)
		{

			global::Android.Graphics.Bitmap? bitmap = null;
			string ext = FileUtils.GetExtensionFromFileName(file.Name).ToLower();

			try
			{

				// On an exception the bitmap stays null and nothing is cached, so the file is
				// tried again on a later bind.
				bitmap = GetFileThumbnail(file);

			}
			catch (System.Exception e)
			{

				e.PrintStackTrace();

			}


			activity.RunOnUiThread(new Runnable(() =>
			{

				try
				{



					// The row's Tag is checked again on the UI thread, because it may have been
					// rebound while decoding ran.
					if (((string)viewHolder.thumbnail.Tag).Equals(tag))
					{

						if (bitmap == null)
						{

							UpdateFileIcon(viewHolder, ext);
						}
						else
						{

							// The fade-in plays only for freshly decoded bitmaps, not for cache
							// hits.
							Animation? animation = AnimationUtils.LoadAnimation(activity, Resource.Animation.fade_in);
							viewHolder.thumbnail.StartAnimation(animation);
							UpdateThumbnailIcon(viewHolder, bitmap);
						}

					}




				}
				catch (System.Exception e)
				{

					e.PrintStackTrace();
				}


			}));



		}

		/// <summary>
		/// Empties the same static cache as ClearCache, so it affects every adapter instance.
		/// </summary>
		public void ResetCache()
		{
			cacheSize = 0;
			cache.Clear();
		}

		private global::Android.Graphics.Bitmap? GetFileThumbnail(ISOFile file)
		{

			string path = file.Path;

			global::Android.Graphics.Bitmap? bitmap = null;

			string extension = FileUtils.GetExtensionFromFileName(file.Name).ToLower();

			// With thumbnails off, a null is still cached, so paths bound meanwhile keep the
			// generic icon until the cache is cleared.
			if (ISOSettings.getInstance().GetShowThumbnails())
			{

				if (extension.Equals("mp4"))
				{

					bitmap = Thumbnails.GetVideoThumbnail(file);

				}
				else if (extension.Equals("png") || extension.Equals("jpg") || extension.Equals("bmp") || extension.Equals("webp") || extension.Equals("gif"))
				{

					bitmap = Thumbnails.GetImageThumbnail(file);


				}
			}


			// The limit is checked before this bitmap is added, so the total may exceed it by one
			// bitmap until the next insert.
			CheckCacheSize();

			AddBitmapToCache(path, bitmap);

			return bitmap;

		}

		private void AddBitmapToCache(string path, global::Android.Graphics.Bitmap? bitmap)
		{

			cache[path] = bitmap;

			if (bitmap != null)
			{

				// Only real bitmaps count toward the size limit; null entries add nothing.
				Interlocked.Add(ref cacheSize, bitmap.AllocationByteCount);
			}


		}

		private void CheckCacheSize()
		{

			if (cacheSize > MAX_CACHE_SIZE)
			{

				ResetCache();

			}
		}



		public class ViewHolder : RecyclerView.ViewHolder
		{

			private FileAdapter adapter;
			public ImageView thumbnail;
			public TextView filename;
			public TextView extension;
			public TextView size;
			public TextView date;

			public ViewHolder(View? itemView, Func<int, bool>? itemClicked, FileAdapter adapter) : base(itemView)
			{


				this.adapter = adapter;
				thumbnail = (ImageView)itemView.FindViewById(Resource.Id.thumbnail);
				filename = (TextView)itemView.FindViewById(Resource.Id.FileName);
				extension = (TextView)itemView.FindViewById(Resource.Id.FileExtension);
				size = (TextView)itemView.FindViewById(Resource.Id.file_size);
				date = (TextView)itemView.FindViewById(Resource.Id.file_date);


				// The callback returns true when it handled the tap; false, or no callback, opens
				// the context menu instead.
				itemView.Click += (sender, e) =>
				{

					if (itemClicked == null)
					{
						adapter.lastPositionPressed = this.LayoutPosition;
						itemView.ShowContextMenu();
					}
					else if (!itemClicked(this.LayoutPosition))
					{

						adapter.lastPositionPressed = this.LayoutPosition;
						itemView.ShowContextMenu();

					}


				};


				// A long click always records the position and opens the context menu.
				itemView.LongClick += (sender, e) =>
				{


					adapter.lastPositionPressed = this.LayoutPosition;
					itemView.ShowContextMenu();

				};


			}


		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{





			// itemLayout must be set through SetItemLayout before the first view holder is
			// created.
			return new ViewHolder(inflater.Inflate(this.itemLayout, parent, false), itemClicked, this);


		}

		public int GetPosition()
		{

			// Stays 0 until a row has been pressed.
			return lastPositionPressed;

		}

		public static void ClearCache()
		{

			cacheSize = 0;
			cache.Clear();

		}


	}




}
