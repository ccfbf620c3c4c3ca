using UnityEngine;
using System;

/// <summary>
/// The user's coins: saved (banked) and the session's (earned since the last bank, lost on a death).
/// </summary>
[Serializable]
public class GoldenMos
{
    [SerializeField]
    int saved;

    [SerializeField]
    int totalSaved;

    [NonSerialized]
    public int session;

    public event Action<GoldenMos> OnChanged;

    public GoldenMos () {}

    public int Saved
    { get { return this.saved; } }

    public int TotalSession
    { get { return this.saved + this.session; } }

    /// <summary>
    /// Every coin ever banked: the score posted to the leaderboards.
    /// </summary>
    public int TotalSaved
    { get { return this.totalSaved; } }

    public string savedText
    { get { return string.Format("{0:n0}", this.saved); } }

    #region Session

    /// <summary>
    /// Adds coins earned in the world, times the store's coin boost.
    /// </summary>
    public void AddSession (int value, bool dispatch, bool popup)
    {
        value *= GameSession.coinMultiplier;
        this.session += value;

        if (popup)    { SpawnCoinPopup(value); }
        if (dispatch) { DispatchChange(); }
    }

    public void SetSession (int value)
    {
        this.session = value;
        DispatchChange();
    }

    public void ResetSession ()
    { SetSession(0); }

    /// <summary>
    /// Banks the session's coins (a checkpoint is saved, or the world completed).
    /// </summary>
    public void BankSession ()
    {
        int value = this.session;
        this.session = 0;
        BankValue(value, true);
    }

    public void SpawnCoinPopup (int value)
    {
        Player player = WorldObject.Instance.GetPlayer();
        CoinPopup popup = SpawnManager.Instance.Spawn(EffectType.CoinPopup, player.Physics.CenterPosition).GetComponent<CoinPopup>();
        popup.StartMove(value, true);
    }

    #endregion

    #region Saved

    public void BankValue (int value, bool dispatch)
    {
        this.totalSaved += value;
        AddSaved(value, dispatch);
    }

    public void AddSaved (int value, bool dispatch)
    {
        this.saved += value;
        TorravioData.Save();

        if (dispatch) { DispatchChange(); }
    }

    public void UseSaved (int value, bool dispatch)
    { AddSaved(-value, dispatch); }

    #endregion

    public void DispatchChange ()
    {
        if (OnChanged != null) { OnChanged(this); }
    }
}
