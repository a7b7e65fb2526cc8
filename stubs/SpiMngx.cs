// Stand-in for SpiMngx, the Susie plug-in manager library (not available here).
// Susie plug-ins are Win32 DLLs that cannot be loaded on this machine, so this
// manager loads none: Plugins and ImagePlugins stay empty, QueryImagePlugin
// answers null, and Utility.LoadImage reads every image itself.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SpiMngx
{
	[Flags]
	public enum LoadFlag
	{
		None = 0
	}

	public class SusiePlugin
	{
		private string[] infos = new string[0];

		public string GetPluginInfo(int index)
		{
			return index < infos.Length ? infos[index] : string.Empty;
		}
	}

	public class ImagePlugin : SusiePlugin
	{
		public Image GetPicture(string path)
		{
			return null;
		}
	}

	public class SpiManager : IDisposable
	{
		public List<SusiePlugin> Plugins = new List<SusiePlugin>();
		public List<ImagePlugin> ImagePlugins = new List<ImagePlugin>();

		public SpiManager(LoadFlag flag, string[] dirs)
		{
		}

		public ImagePlugin QueryImagePlugin(string path)
		{
			return null; // no plug-in is loaded, so none can read the file
		}

		public void Dispose()
		{
			Plugins.Clear();
			ImagePlugins.Clear();
		}
	}
}
