/*
 * Holds the GameCamera reference that TorravioGame uses to start intros.
 */
using DG.Tweening;
using UnityEngine;

public class GameManager : MonoBehaviour {
    public GameCamera gameCamera;
}
