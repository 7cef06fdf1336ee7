using System;
using System.Diagnostics;
using System.Reflection;
using System.Drawing;
using System.IO;

namespace Garnotix.Windows.AboutDialog
{
	/// <summary>
	/// PolyAssemblyInfo.
	/// </summary>
	public sealed class PolyAssemblyInfo
	{			
		//Static instance	
		private static readonly PolyAssemblyInfo m_instance;

		/// <summary>
		/// Static constructor.
		/// </summary>
		static PolyAssemblyInfo()
		{
			m_instance = new PolyAssemblyInfo();
		}

		/// <summary>
		/// Private constructor.
		/// </summary>
		private PolyAssemblyInfo()
		{
			try
			{
				Assembly assembly = Assembly.GetEntryAssembly();
				Debug.Assert( assembly != null );

				AssemblyName assemblyName = assembly.GetName();

				m_name = assemblyName.Name;
				m_version = assemblyName.Version.ToString( 4 );
				m_shortVersion = assemblyName.Version.ToString( 2 );

				// get version strings.
				foreach ( Object attribute in assembly.GetCustomAttributes( false ) )
				{
					switch ( attribute.GetType().ToString() )
					{
						case "System.Reflection.AssemblyCompanyAttribute":
							m_company = ((AssemblyCompanyAttribute)attribute).Company;	
							break;
						case "System.Reflection.AssemblyCopyrightAttribute":
							m_copyright = ((AssemblyCopyrightAttribute)attribute).Copyright;
							break;
						case "System.Reflection.AssemblyDescriptionAttribute":
							m_description = ((AssemblyDescriptionAttribute)attribute).Description;
							break;
						case "System.Reflection.AssemblyProductAttribute":
							m_product = ((AssemblyProductAttribute)attribute).Product;
							break;
						case "System.Reflection.AssemblyTitleAttribute":
							m_title = ((AssemblyTitleAttribute)attribute).Title;
							break;
						case "System.Reflection.AssemblyTrademarkAttribute":
							m_trademark = ((AssemblyTrademarkAttribute)attribute).Trademark;
							break;
						default:
							break;
					}
				}
			}
			catch ( Exception )
			{
				m_name = String.Empty;
				throw;
			}
		}		

		private String m_name;		

		/// <summary>
		/// Assmebly name.
		/// </summary>
		public String Name	
		{
			get
			{
				return m_name;
			}
		}		
		
		private String m_title;

		/// <summary>
		/// Assembly title.
		/// </summary>
		public String Title
		{
			get
			{
				return m_title;
			}
		}	
		
		private String m_description;

		/// <summary>
		/// Assembly description.
		/// </summary>
		public String Description
		{
			get
			{
				return m_description;
			}
		}		
		
		private String m_product;
		
		/// <summary>
		/// Assembly product.
		/// </summary>
		public String Product
		{
			get
			{
				return m_product;
			}
		}		
		
		private String m_version;

		/// <summary>
		/// Assembly version.
		/// </summary>
		public String Version
		{
			get
			{
				return m_version;
			}
		}	
		
		private String m_shortVersion;

		/// <summary>
		/// Assembly short version.
		/// </summary>
		public String ShortVersion
		{
			get
			{
				return m_shortVersion;
			}
		}		
		
		private String m_company;

		/// <summary>
		/// Assembly company.
		/// </summary>
		public String Company
		{
			get
			{
				return m_company;
			}
		}	
		
		private String m_copyright;

		/// <summary>
		/// Assmebly copyright.
		/// </summary>
		public String Copyright
		{
			get
			{
				return m_copyright;
			}
		}	
		
		private String m_trademark;

		/// <summary>
		/// Assembly trademark.
		/// </summary>
		public String Trademark
		{
			get
			{
				return m_trademark;
			}
		}

		/// <summary>
		/// Current instance of this class.
		/// </summary>
		public static PolyAssemblyInfo Instance
		{
			get
			{
				return m_instance;
			}
		}

		/// <summary>
		/// Gets an embedded icon.
		/// </summary>
		/// <param name="iconName">Name of the embedded icon.</param>
		/// <returns>Icon.</returns>
		public static Icon GetEmbeddedIcon( string iconName )
		{
			return new Icon( Assembly.GetEntryAssembly().GetManifestResourceStream( iconName ) );
		}

		/// <summary>
		/// Gets an embedded stream
		/// </summary>
		/// <param name="resourceName">Name of the embedded resource.</param>
		/// <returns>Stream.</returns>
		public static Stream GetEmbeddedStream( string resourceName )
		{
			return Assembly.GetEntryAssembly().GetManifestResourceStream( resourceName );
		}
	}
}
