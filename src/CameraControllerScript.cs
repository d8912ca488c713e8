using UnityEngine;
using System.Collections;
using DG.Tweening;

/// <summary>
/// Camera controller script
/// </summary>
public class CameraControllerScript : MonoBehaviour {

    private Camera             _camera;                   //The camera itself
    public float               _moveTime = 1f;            //Time to move to a new place

    // Use this for initialization
    void Start () {
        _camera = GetComponent<Camera>();
    }

    /// <summary>
    /// The move glides over _moveTime seconds while the field of view jumps to value at once.
    /// </summary>
    public void MoveCamera(Transform place, float value)
    {
        transform.DOMove(place.position, _moveTime);
        _camera.fieldOfView = value;
    }
}
