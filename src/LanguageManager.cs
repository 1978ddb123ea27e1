/*
 * Maps the device's system language to an upper-case two-letter code, falling back to "EN" for
 * languages not listed. Country returns the same code as Language, so Dutch gives "NL" for both.
 */
using UnityEngine;

public class LanguageManager
{
	public string Country {
		get {
			return Language;
		}
	}

	public string Language {
		get {
			switch (Application.systemLanguage) {
			case SystemLanguage.Czech:
				{
					return "CZ";
				}
			case SystemLanguage.German:
				{
					return "DE";
				}
			case SystemLanguage.English:
				{
					return "EN";
				}
			case SystemLanguage.Spanish:
				{
					return "ES";
				}
			case SystemLanguage.French:
				{
					return "FR";
				}
			case SystemLanguage.Polish:
				{
					return "PL";
				}
			case SystemLanguage.Portuguese:
				{
					return "PT";
				}

			case SystemLanguage.Russian:
				{
					return "RU";
				}
			case SystemLanguage.Dutch:
				{
					return "NL";
				}
			default:
				{
					return "EN";
				}
			}
		}
	}
}
