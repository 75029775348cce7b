// Small first-commit UI components on the objects they serve: canvas adapter, label equalizers, invisible
// raycast targets, the VR walk alert's fade, the iPhone X layout holder and the vibration manager.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zalrania.Play;

namespace Zalrania.Player
{
	public static partial class Scenes
	{
		// A screen canvas: its scaler's reference resolution follows orientation and tablet/phone (the scale mode
		// stays the builders' constant pixel size, as they lay screens out in pixels);
		// buttons without a graphic get an invisible raycast target; the labels of a row of sibling buttons or
		// toggles share one best-fit size (Utils.UI's equalizer, or Zalrania.UI's).
		static void AddUiHelpers(Transform canvas, bool utilsEqualizer = true)
		{
			Builder.On<Zalrania.Utils.UI.CanvasAdapter>(canvas.gameObject);
			AddButtonFillers(canvas);
			var rows = canvas.GetComponentsInChildren<Selectable>(true).Where(s => s is Button || s is Toggle)
				.Select(s => s.GetComponentInChildren<Text>(true)).Where(t => t != null).GroupBy(t => t.transform.parent.parent);
			foreach (var row in rows.Where(r => r.Count() > 1))
			{
				var labels = row.ToList();
				labels.ForEach(t => t.resizeTextForBestFit = true);
				if (utilsEqualizer)
				{
					var e = Builder.On<Zalrania.Utils.UI.FontSizeEqualizer>(row.Key.gameObject);
					e.texts = labels;
					e.ed_delayBeforeCalculation = 0.5f;
				}
				else
				{
					var e = Builder.On<Zalrania.UI.FontSizeEqualizer>(row.Key.gameObject);
					e.texts = labels;
					e.ed_delayBeforeCalculation = 0.5f;
				}
			}
		}

		// A button without a graphic of its own: an invisible (empty-mesh) raycast target makes it tappable.
		static void AddButtonFillers(Transform root)
		{
			foreach (var b in root.GetComponentsInChildren<Button>(true).Where(b => b.GetComponent<Graphic>() == null))
				b.targetGraphic = b.gameObject.AddComponent<ButtonFiller>();
		}

		// Play: the VR walk alert (PlayManagerUI.VrWalkAlert shows it) fades out and hides; its text's material
		// follows the text colour; the iPhone X holder (inert on Android) on the canvas; the vibration manager.
		static void AddPlayHelpers(PlayManagerUI ui, Transform canvas)
		{
			var alert = ui.walkAlert;
			var fade = Builder.On<FadeAfterTime>(alert.transform.parent.gameObject);
			fade.image = alert.GetComponent<Image>() ?? alert.AddComponent<Image>();
			fade.image.color = new Color(0f, 0f, 0f, 0.7f);
			fade.alertText = alert.GetComponentInChildren<Text>(true) ?? Builder.Add<Text>("alertText", alert.transform);
			if (fade.alertText.text == "") fade.alertText.text = "Aim at the floor of the model to walk";
			fade.totalDuration = 3f;
			fade.fadeDuration = 1f;
			fade.alertText.gameObject.AddComponent<AdaptTextColor>();
			canvas.gameObject.AddComponent<IPhoneXUIAlter>().background = (RectTransform)canvas;
			Builder.Add<Zalrania.Vibration.VibrationModulable>("VibrationModulable");
		}
	}
}
