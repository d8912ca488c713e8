// Stand-in for PlayMaker's FSM component, a visual-scripting host that no registry serves: plain. The graph it
// runs is scene data, so the scene hands it an action per event; a collision of its body sends the collider's tag.
using System.Collections.Generic;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
    public readonly Dictionary<string, System.Action> actions = new Dictionary<string, System.Action>();

    public void SendEvent(string fsmEventName)
    {
        Debug.Log($"{label} event: {fsmEventName}");
        if (actions.TryGetValue(fsmEventName, out var action)) action();
    }

    void OnCollisionEnter(Collision collision) => SendEvent(collision.collider.gameObject.tag);
}
