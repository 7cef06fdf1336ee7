using System;
using System.Drawing;

namespace Garnotix.Common
{
	//! Class for handling the fonts for drawing strings in the graphical output.
	//! Equal fonts are only stored one time. If they are no longer needed they
	//! will be destroyed. This way no font will be stored more than once.
	public class FontManager:ReferenceCounter<Font>
	{
		private static FontManager m_instance = new FontManager();

		public static FontManager Instance
		{
			get{ return(m_instance);}
		}

		//! Private constructor for a singleton.
		private	FontManager()
		{
		}

		//! Creates or returns an existing font with the passed font family and size.
		//! \param family The wanted font family.
		//! \param emSize The wanted font size.
		public static Font CreateFont(FontFamily family, Single emSize)
		{
			Font result = Instance.FindResource(delegate(Font f){ return(f.FontFamily.Equals(family) && f.Size == emSize);});
			if(result != null)
				return(result);

			result = new Font(family, emSize);
			
			Instance.Attach(ref result);
			return(result);
		}

		//! Creates or returns an existing font with the passed font name and size.
		//! \param familyName The name of wanted font.
		//! \param emSize The wanted font size.
		public static Font CreateFont(String familyName, Single emSize)
		{
			Font result = Instance.FindResource(delegate(Font f){ return(f.Name == familyName && f.Size == emSize);});
			if(result != null)
				return(result);

			result = new Font(familyName, emSize);
			
			Instance.Attach(ref result);
			return(result);
		}
	}
}
