/*
 * Reveals the local model's snapshot image and button once a model is ready, keeping the
 * snapshot's aspect ratio; all three fields must be assigned.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalrania.Scan
{
	public class ScanManagerUI : MonoBehaviour
	{
		public Image m_localModelSnapshot;
		public Text m_localModelText;
		public Button m_localModelBtn;

		public void ModelIsReady()
		{
			Debug.Log("ScanManagerUI >> ModelIsReady >> " + m_localModelText.text);
			m_localModelSnapshot.preserveAspect = true;
			m_localModelSnapshot.gameObject.SetActive(true);
			m_localModelBtn.gameObject.SetActive(true);
		}
	}
}
