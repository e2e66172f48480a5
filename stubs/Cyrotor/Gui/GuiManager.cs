// Replacement for the framework's GUI: the GUI service (screens by name, cursor, modal manager), the GUI datatable element and the tooltip service.
using System.Collections;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using UnityEngine;

namespace Cyrotor.Unity.Gui
{
	public interface IGuiService
	{
		IGuiPanelHelper GuiPanelHelper { get; }

		void Show(string screenName, object[] parameters);

		void Hide(string screenName);

		void ChangeCursor(Texture2D texture, CursorMode cursorMode);

		void ChangeCursorToDefault();

		void SetDefaultCursor(Texture2D texture);
	}

	public interface IGuiPanelHelper
	{
		bool TryGetGuiElement(StaticString name, out GuiElement guiElement);

		bool TryGetTextureFromIcon(GuiElement guiElement, StaticString size, out Texture2D texture);
	}

	public interface IGuiTooltipService
	{
		void HideTooltip();
	}

	public class GuiElement : IDatatableElement
	{
		[XmlIgnore]
		public StaticString Name { get; private set; }

		[XmlAttribute("Name")]
		public string XmlSerializableName
		{
			get { return (string)this.Name; }
			set { this.Name = (StaticString)value; }
		}

		[XmlElement("Title")]
		public string Title { get; set; }

		[XmlElement("Description")]
		public string Description { get; set; }

		[XmlArray("Icons")]
		[XmlArrayItem("Icon")]
		public GuiElement.Icon[] Icons { get; set; }

		public class Icon
		{
			[XmlAttribute("Size")]
			public string Size { get; set; }

			[XmlAttribute("Path")]
			public string Path { get; set; }
		}
	}

	public class GuiManager : Manager, IGuiService, IGuiPanelHelper
	{
		[SerializeField]
		protected MonoBehaviour[] blurComponents = new MonoBehaviour[0];

		protected GuiModalManager modalManager;

		private Texture2D defaultCursor;

		private Texture2D cursor;

		public AgeManager AgeManager
		{
			get { return AgeManager.Instance; }
		}

		public IGuiPanelHelper GuiPanelHelper
		{
			get { return this; }
		}

		public override IEnumerator BindServices()
		{
			yield return base.BindServices();
			Services.AddService<IGuiService>(this);
		}

		public void Show(string screenName, object[] parameters)
		{
			GuiScreen screen = this.FindScreen(screenName);
			if (screen != null)
			{
				screen.Show(parameters);
			}
		}

		public void Hide(string screenName)
		{
			GuiScreen screen = this.FindScreen(screenName);
			if (screen != null)
			{
				screen.Hide();
			}
		}

		public void ChangeCursor(Texture2D texture, CursorMode cursorMode)
		{
			this.cursor = texture;
		}

		public void ChangeCursorToDefault()
		{
			this.cursor = this.defaultCursor;
		}

		public void SetDefaultCursor(Texture2D texture)
		{
			this.defaultCursor = texture;
		}

		public bool TryGetGuiElement(StaticString name, out GuiElement guiElement)
		{
			guiElement = null;
			IDatabase<GuiElement> database = Databases.GetDatabase<GuiElement>(false);
			return database != null && !StaticString.IsNullOrEmpty(name) && database.TryGetValue(name, out guiElement);
		}

		public bool TryGetTextureFromIcon(GuiElement guiElement, StaticString size, out Texture2D texture)
		{
			texture = null;
			if (guiElement != null && guiElement.Icons != null)
			{
				foreach (GuiElement.Icon icon in guiElement.Icons)
				{
					if (icon.Size == (string)size)
					{
						texture = Resources.Load<Texture2D>(icon.Path);
						return texture != null;
					}
				}
			}
			return false;
		}

		protected override void Awake()
		{
			base.Awake();
			this.InitModal();
		}

		protected virtual void InitModal()
		{
			this.modalManager = new GuiModalManager();
			this.modalManager.Init(this.blurComponents);
			GuiModalPanel.GuiModalManager = this.modalManager;
		}

		private GuiScreen FindScreen(string screenName)
		{
			foreach (GuiScreen screen in FindObjectsOfType<GuiScreen>())
			{
				if (screen.name == screenName)
				{
					return screen;
				}
			}
			Diagnostics.LogWarning("No GUI screen is named '{0}'.", screenName);
			return null;
		}
	}

	public class GuiTooltipManager : Manager, IGuiTooltipService
	{
		private AgeTooltip hoveredTooltip;

		public override IEnumerator BindServices()
		{
			yield return base.BindServices();
			Services.AddService<IGuiTooltipService>(this);
		}

		public void HideTooltip()
		{
			foreach (GuiPanelFeature feature in FindObjectsOfType<GuiPanelFeature>())
			{
				feature.Hide(true);
			}
		}

		// The mouse comes to rest on a GUI element: its tooltip, if it has a content, shows until the mouse leaves it.
		protected virtual void Update()
		{
			AgeTooltip tooltip = AgeManager.PointedTooltip;
			if (tooltip != this.hoveredTooltip)
			{
				this.hoveredTooltip = tooltip;
				this.HideTooltip();
				if (tooltip != null && !string.IsNullOrEmpty(tooltip.Content))
				{
					this.ShowTooltip(tooltip);
				}
			}
		}

		// The features that the tooltip's class names (without a class, its description) show its content with its client data as context, at its anchor or else at its element.
		private void ShowTooltip(AgeTooltip tooltip)
		{
			StaticString featureName = string.IsNullOrEmpty(tooltip.Class) ? "Description" : tooltip.Class;
			Rect at = new Rect();
			(tooltip.Anchor != null ? tooltip.Anchor : AgeUtils.Require<AgeTransform>(tooltip)).ComputeGlobalPosition(ref at);
			foreach (GuiPanelFeature feature in FindObjectsOfType<GuiPanelFeature>())
			{
				if (feature.InternalName == featureName)
				{
					feature.AgeTransform.X = at.x;
					feature.AgeTransform.Y = at.y + at.height;
					feature.Show(tooltip.Content, tooltip.ClientData);
				}
			}
		}
	}
}
