using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An alert: a loader while something is processed, or a message closed with its button.
/// </summary>
public class AlertPopup : BaseScreen
{
    public enum DisplayType
    {
        Loader,
        Message
    }

    public Text text;

    public GameObject loader;

    public Button okButton;

    protected override void Awake()
    {
        base.Awake();

        okButton.onClick.AddListener(Pop);
    }

    public void Show(DisplayType type, string message)
    {
        text.text = message;

        loader.SetActive(type == DisplayType.Loader);

        okButton.gameObject.SetActive(type == DisplayType.Message);

        if (!gameObject.activeSelf)
        {
            Push();
        }
    }
}
