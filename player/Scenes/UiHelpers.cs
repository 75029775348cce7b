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
		// A screen canvas scaled to the screen, its reference resolution following orientation and tablet/phone;
		// per screen, the labels of its buttons/toggles share one best-fit size (Zalrania.UI's equalizer or Utils.UI's).
		static void AddUiHelpers(Transform canvas, bool utilsEqualizer = true)
		{
			canvas.GetComponent<CanvasScaler>().uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
			Builder.On<Zalrania.Utils.UI.CanvasAdapter>(canvas.gameObject);
			foreach (Transform screen in canvas)
			{
				foreach (var b in screen.GetComponentsInChildren<Button>(true).Where(b => b.GetComponent<Graphic>() == null))
					b.targetGraphic = b.gameObject.AddComponent<ButtonFiller>();
				var labels = screen.GetComponentsInChildren<Selectable>(true).Select(s => s.GetComponentInChildren<Text>(true)).Where(t => t != null).ToList();
				if (labels.Count < 2) continue;
				labels.ForEach(t => t.resizeTextForBestFit = true);
				if (utilsEqualizer)
				{
					var e = Builder.On<Zalrania.Utils.UI.FontSizeEqualizer>(screen.gameObject);
					e.texts = labels;
					e.ed_delayBeforeCalculation = 0.5f;
				}
				else
				{
					var e = Builder.On<Zalrania.UI.FontSizeEqualizer>(screen.gameObject);
					e.texts = labels;
					e.ed_delayBeforeCalculation = 0.5f;
				}
			}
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
