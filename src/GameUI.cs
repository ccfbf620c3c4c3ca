/*
 * Holds the UI canvas, camera and overlay, and offers static screen lookup through the game's
 * shared UI instance.
 */
using UnityEngine;
using Malee.Hive.UI;
using UnityEngine.UI;
using Malee.Hive.Components;

public class GameUI : MonoBehaviour
{ 
    public Canvas canvas;

    public Camera uiCamera;

    public Image overlay;

    public ScreenCollection screens;

    public static T GetScreen<T>() where T : UIScreen
    {
        return TorravioGame.Instance.gameUI.screens.GetScreen<T>();
    }
}
