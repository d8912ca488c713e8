using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Game manager script
/// </summary>
public class GameManager : MonoBehaviour {

    public static GameManager  instance;                  //The game manager of the level

    public GameObject          _gifButton;                //Button to share the recorded jump
    /// <summary>
    /// Indexed by the value given to AddTrick, so a trick must be 0 or 1.
    /// </summary>
    public string[]            _trickNames                //Names of the tricks by spin direction
                               = { "Front flip", "Back flip" };
    public int                 _trickCoins = 10;          //Coins for one trick
    public float               _trickShowTime = 0.5f;     //How long each trick is shown

    [HideInInspector]
    public int                 _earnedCoins;              //Earned coins
    [HideInInspector]
    public bool                _isLevelCompleted;         //Is level completed or not
    [HideInInspector]
    public bool                _isRecording;              //Is the jump recording or not

    private List<int>          _tricks = new List<int>(); //Tricks done since the last landing
    private Coroutine          _showTricks;               //Coroutine for showing tricks

    // Use this for initialization
    void Awake () {
        // The latest GameManager to wake becomes instance.
        instance = this;
    }

    public void AddTrick(int trick)
    {
        _tricks.Add(trick);
        // Coins are earned when the trick is added, not when it is shown.
        _earnedCoins += _trickCoins;
    }
    public void ShowTrickStates()
    {
        _showTricks = StartCoroutine(ShowTricks());
    }
    IEnumerator ShowTricks()
    {
        // Count is read on each pass, so tricks added while showing are shown too.
        for (int i = 0; i < _tricks.Count; i++)
        {
            Debug.Log(_trickNames[_tricks[i]] + " +" + _trickCoins);
            yield return new WaitForSeconds(_trickShowTime);
        }
        // Only a run that finishes clears the list; when it is stopped early, ClearTricksList does
        // it.
        _tricks.Clear();
    }
    public void StopTricksCoroutine()
    {
        if (_showTricks != null)
        {
            StopCoroutine(_showTricks);
        }
    }
    public void ClearTricksList()
    {
        _tricks.Clear();
    }
    public void ReduceCoins(int stock)
    {
        // Sets the total to stock rather than subtracting it.
        _earnedCoins = stock;
    }
    public void CompleteLevel()
    {
        _isLevelCompleted = true;
        Debug.Log("Level complete");
    }
    public void StartRecord()
    {
        _isRecording = true;
    }
    public void StopRecord()
    {
        // The button is shown only when a recording was on, so a second stop does not bring it
        // back after HideGifButton.
        if (_isRecording)
        {
            _isRecording = false;
            _gifButton.SetActive(true);
        }
    }
    public void HideGifButton()
    {
        _gifButton.SetActive(false);
    }
}
