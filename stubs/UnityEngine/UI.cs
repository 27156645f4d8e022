// Stand-in for Unity's UI, TextMesh Pro and event system, which are not to be had here: the
// components keep what they would show, and the host calls the input handlers.
namespace UnityEngine.UI {

	public class Image : MonoBehaviour {
		public Sprite sprite;
	}
}

namespace TMPro {

	public class TextMeshProUGUI : UnityEngine.MonoBehaviour {
		public string text;
	}
}

namespace UnityEngine.EventSystems {

	public class PointerEventData {
	}

	public interface IPointerDownHandler {
		void OnPointerDown (PointerEventData eventData);
	}
}
