/*
 * One synthesis input, either a blank size or a Paper whose image is loaded when its file exists.
 * Width and Height report the image size if it loaded; otherwise they fall back to the fields,
 * which are 0 for a Paper.
 */
using System.Drawing;
using System.IO;

namespace WPS
{
	public class SynthesisParameter
	{
		public bool isPaper;
		public Paper paper;
		public Image image = null;
		public int width;
		public int height;
 
		public SynthesisParameter(int w, int h)
		{
			isPaper = false;
			width = w;
			height = h;
		}

		public SynthesisParameter(Paper inP)
		{
			isPaper = true;
			paper = inP;
			if (File.Exists(paper.path))
			{
				image = Utility.LoadImage(paper.path);
			}
		}

		public int Width
		{
			get { return (isPaper && image != null) ? image.Width : width; }
		}

		public int Height
		{
			get { return (isPaper && image != null) ? image.Height : height; }
		}
	}
}
