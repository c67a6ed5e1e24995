/*
 * Resolves localized UI strings for one browser locale, looking first in a device's own string
 * resources, then in the devices it inherits from, and finally in the global properties resource.
 * The constructor picks a culture from a comma-separated locale list and normalizes it to a
 * language-region culture, keeping Serbian and the zh-CHT/zh-CHS cases as given. It then builds
 * the global file-based ResourceManager under the RootDirectory preference. Setting
 * StringFactoryDevice afterwards turns on device-first lookup in GetString; until then
 * m_DeviceLocation stays null and only the global resource is searched. Parsing a locale also sets
 * TextDirection as a side effect.
 */
using System;
using System.IO;
using System.Collections;
using System.Resources;
using System.Globalization;
using Com.HP.App.HPToolkit.HPDevice;
using Com.HP.App.HPTools;
using Com.HP.App.HPTools.HPDebug;

namespace Com.HP.App.HPToolkit
{
	/// <summary>
	/// Supplies localized strings from the global and device string resources.
	/// </summary>
	public class StringFactory
	{
		/// <summary>
		/// Global string resource built in the constructor; GetString consults it last.
		/// </summary>
		private ResourceManager m_res;
		/// <summary>
		/// Resource for the current device; only the StringFactoryDevice setter creates it.
		/// </summary>
		private ResourceManager m_DeviceRes;
		/// <summary>
		/// Names of the devices the current device inherits from; searchInheritedDevices walks it
		/// when the device's own resource has no entry.
		/// </summary>
		private ArrayList m_DeviceInheritanceList;
		/// <summary>
		/// Non-null only after a device has been set; GetString uses it as the switch for
		/// device-first lookup.
		/// </summary>
		private string m_DeviceLocation;
		private string m_DeviceResName;
		private string m_PropertiesFilename;
		private string m_textDirection;
		/// <summary>
		/// Country override, "tw" for zh-CHT and "cn" for zh-CHS; when it is set, Country returns
		/// it instead of deriving a country from the locale's region.
		/// </summary>
		private string m_specialCaseCountry;
		/// <summary>
		/// Culture passed to every ResourceManager lookup; it is in language-region form except for
		/// the Serbian and Chinese cases handled in the constructor.
		/// </summary>
		private CultureInfo m_browserLocale;

        /// <summary>
        /// Initializes a new instance of the <see cref="StringFactory"/> class.
        /// </summary>
        /// <param name="propertiesFilename">The properties filename.</param>
        /// <param name="locales">The locales.</param>
		public StringFactory(string propertiesFilename, string locales)
		{
			CultureInfo cInfoPref;

            // Parsing the list also sets TextDirection from the language of the entry that is
            // tried.
            cInfoPref = RetrievePreferredCulture(locales);

			if (propertiesFilename == null)
			{
                // Default resource base name when the caller passes none.
                propertiesFilename = "GlobalStrings.properties";
			}
			// Check for null, and if it is then
			// Default to en-US
			if (cInfoPref == null)
			{
				cInfoPref = new CultureInfo("en-US");
			}
			m_PropertiesFilename = propertiesFilename;
			try
			{
                // Serbian cultures are kept whole. Any other culture is rebuilt from its
                // two-letter language plus the region of its LCID, so fr-CA becomes "fr" + "-" +
                // "CA". If the region cannot be built, the catch falls back to en-US.
                if (cInfoPref.Name.StartsWith("sr")) {
                    m_browserLocale = cInfoPref;
                } else {
                    m_browserLocale = new CultureInfo(cInfoPref.TwoLetterISOLanguageName + "-" + 
                        new RegionInfo(cInfoPref.LCID).TwoLetterISORegionName);
                }
			}
			catch (Exception ex)
			{
				m_browserLocale = new CultureInfo("en-US");
				DebugOutput.WriteLine("Error: " + ex.Message, (int) DebugModes.PROD_ERROR);
			}

            // This check runs after the try block, so these two culture names override whatever
            // the normalization above produced.
            if ((cInfoPref.Name.Equals("zh-CHT")) || (cInfoPref.Name.Equals("zh-CHS"))){ 
                 //Chinese simplified and Chinese traditional locales are used as they are
                 //and the country is set explicitly
				m_browserLocale = cInfoPref;
				if (cInfoPref.Name.EndsWith("CHT"))
				{
					m_specialCaseCountry = "tw";
				}
				else
				{
					m_specialCaseCountry = "cn";
				}
			}

            // Global strings are read from RootDirectory/resources/strings/, with
            // propertiesFilename as the base name passed to the file-based manager.
            m_res = ResourceManager.CreateFileBasedResourceManager(
                propertiesFilename, Preferences.GetValue("RootDirectory") + "/resources" +
                Path.DirectorySeparatorChar + "strings" + Path.DirectorySeparatorChar, 
                null);

			// Starts with no device, so GetString only consults the global resource.
			m_DeviceLocation = null;
		}

		/// <summary>
		/// CurrentCulture CultureInfo class object on which the conversion is based.
		/// </summary>
		public CultureInfo CurrentCulture
		{
			get
			{
				return m_browserLocale;
			}
		}

		/// <summary>
		/// Custom Language string passed into the StringFactory
		/// </summary>
		public virtual string Language
		{
			get
			{
				return m_browserLocale.TwoLetterISOLanguageName;
			}
		}

		/// <summary>
		/// Custom Country string passed into the StringFactory
		/// </summary>
		public virtual string Country
		{
			get
			{
				if (m_specialCaseCountry != null)
				{
					return m_specialCaseCountry; 
				}
				// Without an override, the country comes from the region of the normalized locale;
				// a locale of fr-CA gives CA.
				return new RegionInfo(m_browserLocale.LCID).TwoLetterISORegionName;
			}
		}

		/// <summary>
		/// Device this StringFactory is running against if not the default device configured
		/// for the application.  To clear a previously set device object use
		/// StringFactoryDeviceModel setter instead
		/// </summary>
		public virtual ClientDevice StringFactoryDevice
		{
			set
			{
				// A null device is ignored, so this setter cannot clear a device once one is set.
				if (value != null)
				{
					string fixedName = (string) value["FixedName"];
					m_DeviceInheritanceList = value.InheritanceList;
					m_DeviceResName = fixedName;
					// Device strings live under the device's ProductPath in resources/strings/,
					// with FixedName as the resource base name.
					m_DeviceLocation = (string) value["ProductPath"] + Path.DirectorySeparatorChar +
						"resources" + Path.DirectorySeparatorChar + "strings" 
						+ Path.DirectorySeparatorChar;
					m_DeviceRes = ResourceManager.CreateFileBasedResourceManager(m_DeviceResName, 
						m_DeviceLocation, null);
				}
			}
		}

		/// <summary>
		/// Set the device resource name from the model name of the device; spaces
		/// in the model name are replaced by underscores.
		/// </summary>
		public virtual string StringFactoryDeviceModel
		{
			set
			{
				if (value != null)
				{
					// Spaces become underscores, so a model "Model A1" gives the resource name
					// "Model_A1".
					m_DeviceResName = value.Replace(' ', '_');
				}
			}
		}

		/// <summary>
		/// Text reading direction.  Right To Left vs. Left To Right.
		/// </summary>
		public virtual string TextDirection
		{
			get
			{
				return m_textDirection;
			}
			set
			{
				m_textDirection = value;
			}
		}

		#region [ helper methods ]
		/// <summary>
		/// Loop through all of the comma separated locales until one is found
		/// that comforms to a .NET CultureInfo
		/// </summary>
		/// <param name="locales">comma seperated list of locales</param>
		/// <returns>CultureInfo object, or null if no entry matches</returns>
		protected CultureInfo RetrievePreferredCulture(string locales)
		{
			// Entries are tried in list order and the loop stops at the first culture returned;
			// q-values are never compared, so list order alone decides preference.
			string[] localeArray = locales.Split(',');
			CultureInfo locale = null;

			for (int i = 0; (locale == null) && (i < localeArray.Length); i++)
			{
				locale = RetrieveCulture(localeArray[i]);
			}

			return locale;
		}

		/// <summary>
		/// Retrieve CultureInfo instance corresponding to passed in culture string
		/// </summary>
		/// <param name="locale">culture string ie: en;q=1.1</param>
		/// <returns>CultureInfo, or null for an unknown culture</returns>
		protected CultureInfo RetrieveCulture(string locale)
		{
			string[] localArray = locale.Split(';');
			CultureInfo tempLocale;
			// Only the part before ';' is used, so "fr-FR;q=0.8" yields "fr-FR".
			string lang = localArray[0];
			SetTextDirectionBasedOnLanguage(lang);
			//Special case for Chinese locales CHS .net original translation and CHT SAG translation. 
			//They both can not have Chinese as the language selector so this special case is to
			//use the locale as it is.
            if ((lang.Equals("zh-CHT")) || (lang.Equals("zh-CHS")))
            {
                // These two tags are not passed to CreateSpecificCulture; their own neutral
                // culture is returned.
                tempLocale = new CultureInfo(lang);
            }
            else
            {
                // CreateSpecificCulture turns a neutral tag into a specific culture, for example
                // "de" into de-DE. An unknown tag gives null, so that the next entry is tried.
                try
                {
                    tempLocale = CultureInfo.CreateSpecificCulture(lang);
                }
                catch (CultureNotFoundException)
                {
                    tempLocale = null;
                }
            }

			return tempLocale;
		}

		/// <summary>
		/// Set the text direction of the conversion based on the passed in language.
		/// </summary>
		/// <param name="lang"></param>
		protected void SetTextDirectionBasedOnLanguage(string lang)
		{
			// Case-insensitive prefix test: "ar-SA" and "he" give rtl, and every other language
			// gives ltr.
			if (lang.ToUpper().StartsWith("AR") ||
				lang.ToUpper().StartsWith("HE"))
			{
				TextDirection = "rtl";
				return;
			}
			TextDirection = "ltr";
		}
		#endregion

		/// <summary>
		/// Method that will string format a String using the replacement value passed
		/// in for the first occurrence of $.
		/// </summary>
		/// <param name="element"></param>
		/// <param name="parameter"></param>
		public virtual string GetString(string element, string parameter)
		{
			string resString = this.GetString(element);
			// Only the first '$' is replaced, so "Found $ of $" with "3" gives "Found 3 of $".
			int pos = resString.IndexOf("$");
			if (pos > -1) {
				resString = resString.Substring(0, pos) + parameter + resString.Substring(pos + 1);
			}
			return resString;
		}

		/// <summary>
		/// Returns a string corresponding to passed in element.
		/// </summary>
		/// <param name="element">key corresponding to string entry in resource file
		/// also known as the keyword</param>
		/// <returns>
		/// a string corresponding to the passed in element
		/// Key <element> not found. - if the element was not found in the resource file
		/// empty string is returned when value in resource file is empty
		/// </returns>
		public virtual string GetString(string element)
		{
			string returnVal = null;
            
			try 
			{
				// The device lookup comes first so that a device can override any global string.
				if (m_DeviceLocation != null) 
				{
					returnVal = searchDeviceProperties(element);
				}
				if (returnVal == null) 
				{
					// A null from the device chain falls back to the global resource; an empty
					// string from that chain does not.
					returnVal = m_res.GetString(element, m_browserLocale);
				}
                if (returnVal == null)
                {
                    // A missing key yields a visible placeholder instead of null, so this method
                    // never returns null.
                    returnVal = "Key " + element + " not found.";
                }
			}
            catch (Exception ex)
            {
                // Exceptions from either resource are logged at activity level and also produce
                // the placeholder.
                DebugOutput.WriteLine(ex.Message, (int) DebugModes.ACTIVITY);
                returnVal = "Key " + element + " not found.";
            }

			return returnVal;
		}

		/// <summary>
		/// Search for the string in the current device definition.
		/// </summary>
		/// <param name="element"></param>
		public virtual string searchDeviceProperties(string element)
		{
			string returnVal = null;

			try 
			{
				try 
				{
					// A miss and a failure to load the device resource are both treated as "not
					// found".
					returnVal = m_DeviceRes.GetString(element, m_browserLocale);
				}
				catch
				{
					//We know we will often not find the element in our lookups,
					//no need to log it as an error.
				}

				if (returnVal == null)
				{
					// The inheritance list is only consulted when one was set. Its result,
					// including an empty string, is returned directly.
					if (m_DeviceInheritanceList != null)
					{
						return searchInheritedDevices(element);
					}
					return null;
				}
				else
				{
					//We have a string, but it could be an empty line or a return line.
					//If it's a return line just replace it with an empty string.
					if (returnVal.Equals("\r") || 
						returnVal.Equals("\n") ||
						returnVal.Equals("\r\n"))
					{
						return String.Empty;
					}
					else
					{
						return returnVal;
					}
				}
			}
			catch (Exception ex)
			{
			    DebugOutput.WriteLine(ex.Message, (int) DebugModes.ACTIVITY);
				returnVal = null;
			}
			
			return returnVal;
		}

		/// <summary>
		/// Search for the given element amongst those devices that the searched for
		/// device inherits from.
		/// </summary>
		/// <param name="element"></param>
		public virtual string searchInheritedDevices(string element)
		{
			ResourceManager foundRes = null;
			String foundStr = null;
			try
			{
				string modelName = null;
				string resName = null;
				string resLocation = null;
				for(int x = 1; x <= m_DeviceInheritanceList.Count; x++)
				{
					modelName = (string) m_DeviceInheritanceList[x];
					resName = modelName.Replace(' ', '_');
					// Each parent's strings are read from
					// ProductsDirectory/<name>/resources/strings/, and spaces in the name become
					// underscores in the resource base name.
					resLocation = Preferences.GetValue("ProductsDirectory") +
						Path.DirectorySeparatorChar +
						modelName + Path.DirectorySeparatorChar + 
						"resources" + Path.DirectorySeparatorChar + 
						"strings" + Path.DirectorySeparatorChar;
					try 
					{
						foundRes = ResourceManager.CreateFileBasedResourceManager(resName, 
																								resLocation, null);
						// The first parent that has the key wins. An error on one parent is
						// swallowed and the next parent is tried.
						foundStr = foundRes.GetString(element, m_browserLocale);
						if (foundStr != null)
						{
							//We have a string, but it could be an empty line or a return line.
							//If it's a return line just replace it with an empty string.
							if (foundStr.Equals("\r") || 
								foundStr.Equals("\n") ||
								foundStr.Equals("\r\n"))
							{
								return String.Empty;
							}
							else
							{
								return foundStr;
							}
						}
					}
					catch
					{
						//The element is often not found in an inherited device.
					}
				}
				// When no parent has the key, the result is an empty string rather than null, so
				// GetString does not fall back to the global resource in this case.
				return String.Empty;
			}
			catch (Exception ex)
			{
			    DebugOutput.WriteLine(ex.Message, (int) DebugModes.ACTIVITY);
				// A failure outside a single parent lookup returns null, which lets GetString fall
				// back to the global resource.
				return null;
			}
		}
	}
}
