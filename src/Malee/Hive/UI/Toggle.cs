/*
 * Extends Unity's Toggle to show onGraphic when on and offGraphic when off, syncing once in Start
 * and again after each value change.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Malee.Hive.UI
{
	public class Toggle : UnityEngine.UI.Toggle
  {
    public Graphic onGraphic;
    public Graphic offGraphic;

    #region Start

    protected override void Start()
    {
      base.Start();
      
      Refresh();
      // This registers the Refresh(bool) overload, which matches the bool that onValueChanged
      // passes; OnDestroy removes the same listener.
      onValueChanged.AddListener(Refresh);
    }

    #endregion

    #region OnDestroy

    protected override void OnDestroy()
    {
      base.OnDestroy();

      onValueChanged.RemoveListener(Refresh);
    }

    #endregion

    #region Refresh

    public void Refresh()
    {
      Refresh(isOn);
    }

    public void Refresh(bool isOn)
    {
      if (onGraphic != null)
      {
        onGraphic.gameObject.SetActive(isOn);
      }

      if (offGraphic != null)
      {
        offGraphic.gameObject.SetActive(!isOn);
      }
    }

    #endregion
	}
}
