using System;
using System.Text;
using System.Globalization;
using System.Resources;
using System.Reflection;

namespace DownloadManager
{
	/// <summary>
	/// Singleton created on first access to Instance. The culture and resource set are fixed at
	/// that moment.
	/// </summary>
	public class Localization
	{
		// Singleton Instance
		private static Localization _instance;

		private ResourceManager resourceManager;
		private string productSku;

		public static Localization Instance
		{
			get
			{
				if( _instance == null )
					_instance = new Localization();
				return _instance;
			}
		}

		public Localization()
		{
			// The .NET culture name. Assumes that the casing is consistent with that name
			string cultureName = System.Globalization.CultureInfo.CurrentCulture.Name.ToLower();
			
			// Example: "it-ch" becomes "it-IT", and "zh-cn" falls back to "en-US".
			string culture = GetFullCultureName(cultureName); // e.g. "en-US"

			// ParseXML reads only Sku nodes whose id equals this value.
			productSku = "russian"; // Temp Hack

			// Example: "DownloadManager.Resources.Strings-it-IT". This must match an embedded
			// resource name.
			string rescfg = string.Format("DownloadManager.Resources.Strings-{0}", culture);

			resourceManager = new ResourceManager(rescfg, Assembly.GetExecutingAssembly() );
		}

		/// <summary>
		/// Matched by prefix on a lowercased name, in this order. Any "pt" culture maps to pt-BR.
		/// </summary>
		public string GetFullCultureName( string cultureName )
		{
			// We default to english if necessary

			// System sometimes sets the name as en even when the language is English(United States)
			if( cultureName.StartsWith( "en" ) )
			{
				return "en-US";
			}
			else if( cultureName.StartsWith( "de" ) )
			{
				return "de-DE";
			}
			else if( cultureName.StartsWith( "es" ) )
			{
				return "es-ES";
			}
			else if( cultureName.StartsWith( "fr" ) )
			{
				return "fr-FR";
			}
			else if( cultureName.StartsWith( "it" ) )
			{
				return "it-IT";
			}
			else if( cultureName.StartsWith( "ru" ) )
			{
				return "ru-RU";
			}
			else if( cultureName.StartsWith( "pl" ) )
			{
				return "pl-PL";
			}
			else if( cultureName.StartsWith( "pt" ) )
			{
				return "pt-BR";
			}

			// Default to english
			return "en-US";
		}

		public string GetString( string code )
		{
			string value = "";
			try
			{
				value = resourceManager.GetString( code ) ?? "";
				// Resources store line breaks as the two characters backslash and n; this turns
				// them into real newlines.
				value = value.Replace( "\\n", "\n" );
			}
			catch( Exception )
			{
			}
			return value;
		}

		public string GetProductSku()
		{
			return productSku;
		}
	}
}
