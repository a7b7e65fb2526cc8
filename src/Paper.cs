/*
 * Models wallpaper entries and named groups of wallpaper paths. A Paper is either an image file
 * with layout, resize, offset, count and display settings, or a folder when isPaper is false. Its
 * icon index is worked out from the file extension on first read and then cached. PaperGroup holds
 * a title, an id and a list of paths, and can be copied either keeping its id or getting a fresh
 * one.
 */
using System;
using System.Collections.Generic;

namespace WPS {
	public class Paper {
		public string path;
		public int layout;
		public int resize;
		public int count;
		public string display;
		public int wx;
		public int wy;
		public int ox;
		public int oy;
		public bool isPaper;
		/// <summary>
		/// When o is not null it must have at least two elements: o[0] becomes ox and o[1] becomes
		/// oy.
		/// </summary>
		public Paper(string p, int l, int r, int[] o, int c, string d) {
			path = p;
			layout = l;
			resize = r;
			if (o != null) {
				ox = o[0];
				oy = o[1];
			} else {
				ox = 0;
				oy = 0;
			}
			count = c;
			display = d;
			isPaper = true;
		}
		/// <summary>
		/// When b is false, only path and isPaper are set; the other fields keep their defaults of
		/// zero or null.
		/// </summary>
		public Paper(string p, bool b) {
			path = p;
			isPaper = b;
			if (isPaper) {
				layout = 1;
				resize = 999;
				ox = 0;
				oy = 0;
				count = 0;
				display = string.Empty;
			}
		}
		public Paper(string p) : this(p, true) {
		}
		/// <summary>
		/// -1 means the index is not yet computed, and GetIconIndex fills it only while it still
		/// holds -1.
		/// </summary>
		public int iconIndex = -1;
		public int IconIndex {
			get {
				GetIconIndex(this);
				return iconIndex;
			}
		}
		static void GetIconIndex(Paper paper) {
			if (paper.iconIndex == -1) {
				if (paper.isPaper) {
					string ext = System.IO.Path.GetExtension(paper.path);
					// The extension includes its leading dot, so ".png" gives "png"; a path with
					// no extension is mapped to Other.
					if (ext.Length > 1) {
						switch (ext.Substring(1).ToLower()) {
							case "jpg":
							case "jpeg":
							case "jfif":
								paper.iconIndex = (int)IconType16B.Jpg;
								break;
							case "png":
								paper.iconIndex = (int)IconType16B.Png;
								break;
							case "bmp":
								paper.iconIndex = (int)IconType16B.Bmp;
								break;
							case "webp":
								paper.iconIndex = (int)IconType16B.Webp;
								break;
							case "gif":
								paper.iconIndex = (int)IconType16B.Gif;
								break;
							default:
								paper.iconIndex = (int)IconType16B.Other;
								break;
						}
					} else {
						paper.iconIndex = (int)IconType16B.Other;
					}
				} else {
					paper.iconIndex = (int)IconType16B.FolderClose;
				}
			}
		}
	}
	public class PaperGroup {
		public string title;
		public string id;
		public List<string> paths;
		public PaperGroup(string t, string i) {
			title = t;
			// An empty id is replaced by a new GUID, so Copy keeps the original id only when that
			// id is non-empty.
			id = i.Length > 0 ? i : Guid.NewGuid().ToString();
			paths = new List<string>();
		}
		public PaperGroup() {
			title = Preference.default_group_name;
			id = Guid.NewGuid().ToString();
			paths = new List<string>();
		}
		/// <summary>
		/// Makes a duplicate with a suffixed title and a new GUID, unlike Copy, which keeps the
		/// title and id.
		/// </summary>
		public PaperGroup(PaperGroup pg) {
			title = pg.title + " の複製";
			id = Guid.NewGuid().ToString();
			paths = new List<string>();
			paths.AddRange(pg.paths);
		}
		public PaperGroup Copy() {
			PaperGroup r = new PaperGroup(title, id);
			r.paths.AddRange(this.paths);
			return r;
		}
	}
}
