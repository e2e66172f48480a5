// Replacement for the framework's localization: "%Key" looked up in the XML files under Public/Localization/<language>/; a missing key comes back unchanged.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Localization
{
	public interface ILocalizationService
	{
		string CurrentLanguage { get; }

		string LocalizeString(string key);
	}

	public class LocalizationManager : Manager, ILocalizationService
	{
		private readonly Dictionary<string, string> texts = new Dictionary<string, string>();

		public string CurrentLanguage
		{
			get
			{
				return "english";
			}
		}

		public override IEnumerator BindServices()
		{
			yield return base.BindServices();
			string directory = Path.Combine(Databases.PublicDirectory, "Localization", this.CurrentLanguage);
			if (Directory.Exists(directory))
			{
				foreach (string path in Directory.GetFiles(directory, "*.xml", SearchOption.AllDirectories))
				{
					foreach (XElement element in XDocument.Load(path).Root.Elements())
					{
						string key = (string)element.Attribute("Name");
						if (key != null)
						{
							this.texts[key.StartsWith("%") ? key : "%" + key] = element.Value;
						}
					}
				}
			}
			base.SetLastError(0, string.Format("{0} localized texts loaded ({1}).", this.texts.Count, this.CurrentLanguage));
			Services.AddService<ILocalizationService>(this);
		}

		public string LocalizeString(string key)
		{
			string text;
			return key != null && this.texts.TryGetValue(key, out text) ? text : key;
		}
	}
}
