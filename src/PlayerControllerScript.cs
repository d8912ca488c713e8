/*
 * Drives the player's jump-and-flip loop along a chain of jump places under Level/JumpPlaces,
 * whose children are named by index. On the ground, a press shows a swinging aim arrow and the
 * release calls DoJump, which hands the character to the PuppetMaster ragdoll and launches the
 * hips. While flying, holding the screen spins the hips, and crossing 90 degrees scores tricks. A
 * downward raycast, or a collision with layer 11, ends the flight; Landing then advances
 * _currentJumpPlace, arms the next place and may record a spawn point. Death rewinds the place
 * state to the last spawn point and respawns there, and numeric settings are read from child
 * object names with float.Parse.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

/// <summary>
/// Player controller script
/// </summary>
public class PlayerControllerScript : MonoBehaviour {

    private Animator           _animator;                 //Player's aniamtor
    private AudioSource        _audioSource;              //Player's audio Source
    private Rigidbody          _rigidbody;                //Player's body
    private Transform          _jumpPlaces;               //Jump places on level
    private CameraControllerScript _cameraController;     //Camera controller

    public AudioClip[]         _clips;                    //Audio clips
    public Rigidbody           _hips;                     //Players' hips
    public LayerMask           _whatIsPlayer;             //Player's Layer mask
    public LayerMask           _whatIsGround;             //Ground Layer mask

    public Transform           _throwingPointsTransform;  //The parent transform for throwing points
    public RootMotion.Dynamics.PuppetMaster _puppetMaster;//Player's Puppet Master to do Ragdoll Phyhsics
    public ParticleSystem      _jumpFX;                   //Particle system for jumping
    public ParticleSystem      _landingFX;                //Particle system for landing

    public float               _swipeLength;              //Swiping Lenght on the screen
    public float               _rotationSmoothnes;        //Curent rotation value
    //Different jump forces
    public float               _maxThrowingForce;
    /// <summary>
    /// Used both as the torque applied each frame while spinning and as the hips' maximum angular
    /// velocity.
    /// </summary>
    public float               _torqueForce;

    [HideInInspector]
    public bool                _isFlying;                 //is player flying in the air or not
    [HideInInspector]
    public bool                _isUnderControl            //Can we  control the player
                               = true;
    [HideInInspector]
    public bool                _isDead;                   //is player dead or not

    private Vector2            _firstPressPos;            //Position for the first press on the screen
    private Vector2            _secondPressPos;           //Position for the second press on the screen
    private float              _currentSwipeX;            //Current swiping value in the X axis
    private float              _touchesDistance;          //The distance between two touches
    private float              _touchesAngle;             //The angle between two touches
    [HideInInspector]
    public bool                _isTouched;                //is screen touched or not
    [HideInInspector]
    public int                 _currentJumpPlace = -1;    //Current Jump place value
    private Tween              _jumpArrowTween;           //Jump arrow tween
    private float              _currentAngle;             //CUrrent angle
    /// <summary>
    /// Coin total captured at a normal landing and passed to ReduceCoins during Death's rewind.
    /// </summary>
    private int                _earnedCoinsStock;         //The stock of an earned coins
    private bool               _isWrithed;                //Is Player writhed or not
    private bool               _isFlipped;                //Is Player flipped or not
    private Coroutine          _waitForLanding;           //Coroutine for waiting for landing
    private Transform          _currentSpawnPoint;        //Curent spawn point in the level
    public  bool               _isOnSpawningPoint = true; //Is player on the spawning point or not
    /// <summary>
    /// Per-place override read from a NewJumpForce child's name; 0 means _maxThrowingForce is used
    /// instead.
    /// </summary>
    private float              _newJumpForce;             //The new jump force value

    // Use this for initialization
    void Start () {
        GetComponent<CapsuleCollider>().radius = 0.3f;
        _animator = GetComponent<Animator>();
        _audioSource = GetComponent<AudioSource>();
        _rigidbody = GetComponent<Rigidbody>();
        // The effects are detached so they play at the positions set just before each Play, rather
        // than moving with the player.
        _jumpFX.transform.parent = null;
        _landingFX.transform.parent = null;
        _hips.maxAngularVelocity = _torqueForce;
        // Seeds the previous-frame angle that FlyingController compares against to detect tricks.
        _currentAngle = _hips.transform.localEulerAngles.z;
        // Children of this object are looked up by index as their name, for example
        // "3/SpawnPoint".
        _jumpPlaces = GameObject.Find("Level/JumpPlaces").transform;
        _cameraController = Camera.main.gameObject.GetComponent<CameraControllerScript>();
        _throwingPointsTransform.gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update () {


        if (!_isDead && _isUnderControl )
        {
            if (!_isFlying)
            {
                StayingController();
            }
            else
            {
                FlyingController();
            }
        }
        else
        {
            if (_isDead)
            {
                // After death, Z rotation of the hips is freed so the ragdoll can tumble.
                _hips.constraints &= ~RigidbodyConstraints.FreezeRotationZ;
            }
        }
    }

    private void StayingController()
    {
        // The grandparent is the collider set by Landing, so this check only runs while standing
        // on one.
        if (transform.parent.parent != null)
        {

            // Euler z is in 0..360, so this catches a tilt of more than 40 degrees either way: 45
            // is caught, but 350 (a tilt of -10) is not.
            if ((transform.parent.parent.eulerAngles.z > 40 &&
                        transform.parent.parent.eulerAngles.z < 180) ||
                        (transform.parent.parent.eulerAngles.z < 320 &&
                        transform.parent.parent.eulerAngles.z > 180))
            {
                transform.parent.parent = null;
                // Detaches first so the player stops following the tilted platform, then sends the
                // death event to the FSM on the hips.
                _puppetMaster.transform.Find("Hips").GetComponent<PlayMakerFSM>().SendEvent("ALWAYS DEATH");
                return;
            }
        }
        if (_currentSpawnPoint != null)
        {
            // While the player is still on the spawn point, it is kept from sinking below that
            // point's height.
            if (transform.position.y < _currentSpawnPoint.position.y && _isOnSpawningPoint)
            {
                transform.position = new Vector3(transform.position.x, _currentSpawnPoint.position.y, transform.position.z);
            }
        }

        if (Input.GetMouseButtonDown(0))
        {

            _isTouched = true;
            _firstPressPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            _throwingPointsTransform.gameObject.SetActive(true);
            // The arrow starts at 90 degrees on X and swings to 30 and back over one second each
            // way until release.
            _throwingPointsTransform.localEulerAngles = new Vector3(90, 0, 0);
            _jumpArrowTween = _throwingPointsTransform.DOLocalRotate(new Vector3(30, 0, 0), 1f, RotateMode.Fast).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutCubic);
            // Kills the previous tween with id 2 so only one colour loop runs; the new loop gets
            // the same id.
            DOTween.Kill(2);
            _throwingPointsTransform.GetChild(0).GetComponent<SpriteRenderer>().color = Color.green;
            _throwingPointsTransform.GetChild(0).GetComponent<SpriteRenderer>().DOColor(Color.red, 1f).SetEase(Ease.InOutCubic).SetLoops(-1, LoopType.Yoyo).SetId(2);
        }
        if (Input.GetMouseButton(0) && _isTouched)
        {
            _animator.SetBool("ready", true);
            _secondPressPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            _touchesDistance = Vector2.Distance(_firstPressPos, _secondPressPos);
            _currentSwipeX = _secondPressPos.x - _firstPressPos.x;
        }
        if (Input.GetMouseButtonUp(0))
        {
            if (_isTouched == false) return;
            // Direction runs from the pivot to the arrow's first child, and its length is
            // _newJumpForce, or _maxThrowingForce when that is 0; for example, a NewJumpForce of 8
            // gives a launch of speed 8 along the arrow.
            DoJump((_throwingPointsTransform.GetChild(0).position - _throwingPointsTransform.position).normalized * (_newJumpForce == 0 ? _maxThrowingForce: _newJumpForce));
        }
    }
    //Character Jumping
    public void DoJump(Vector3 jumpForce)
    {
        // A jump right after a landing can interrupt the pin blend in WaitForLanding, so that
        // coroutine is stopped before the puppet weights are reset.
        if (_waitForLanding != null)
        {
            StopCoroutine(_waitForLanding);
        }
        GameManager.instance.StopTricksCoroutine();
        transform.parent.parent = null;
        _audioSource.PlayOneShot(_clips[0]);
        // The root goes kinematic because the ragdoll hips, not the root body, carry the flight.
        _rigidbody.isKinematic = true;
        _isTouched = false;
        _isOnSpawningPoint = false;
        // Pin 0 and mapping 1 hand the character fully to the ragdoll; WaitForLanding later
        // reverses this.
        _puppetMaster.pinWeight = 0;
        _puppetMaster.mappingWeight = 1f;
        _jumpFX.transform.position = transform.position;
        _jumpFX.Play();
        _jumpArrowTween.Kill();
        // -90 reads back as 270 in localEulerAngles, the middle of the 240..300 upright window
        // FlyingController requires before it accepts a landing.
        _hips.transform.localEulerAngles = new Vector3(_hips.transform.localEulerAngles.x, _hips.transform.localEulerAngles.y, -90);
        // All rotation stays frozen until the player holds the screen to spin.
        _hips.constraints = RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ;
        // VelocityChange changes speed directly, regardless of mass.
        _hips.AddForce(jumpForce, ForceMode.VelocityChange);
        _throwingPointsTransform.gameObject.SetActive(false);
        _firstPressPos = Vector3.zero;
        _secondPressPos = Vector3.zero;
        _touchesDistance = 0;
        _currentSwipeX = 0;
        _animator.SetTrigger("writhe");
        _animator.SetBool("ready", false);
        _isFlying = true;
        GameManager.instance.StartRecord();
        GameManager.instance.HideGifButton();
    }
    //Fly control method
    private void FlyingController()
    {
        // Keeps the animated target following the first muscle, half a unit lower and facing +X,
        // so the mapping stays aligned in flight.
        _puppetMaster.targetRoot.position = _puppetMaster.muscles[0].rigidbody.position + new Vector3(0, -0.5f, 0);
        _puppetMaster.targetRoot.rotation = Quaternion.Euler(0, 90, 0);
        // Caps speed at _maxThrowingForce, including bounce speeds set further down.
        _hips.velocity = Vector3.ClampMagnitude(_hips.velocity, _maxThrowingForce);
        RaycastHit hit;
        // Ground within one unit below the hips counts as a landing only when the hips are
        // upright, with z between 240 and 300.
        if (Physics.Raycast(_hips.transform.position, Vector3.down, out hit, 1f, _whatIsGround))
        {
            if (_hips.transform.localEulerAngles.z > 240 && _hips.transform.localEulerAngles.z < 300)
            {
                // Only the next place counts: with _currentJumpPlace at 2, the hit collider's
                // parent must be named "3".
                if (hit.collider.transform.parent.name != (_currentJumpPlace + 1).ToString()) return;
                _landingFX.transform.position = transform.position;
                _landingFX.Play();
                // A JumpForce child turns the landing into a bounce.
                if (_jumpPlaces.Find(_currentJumpPlace + 1 + "/JumpForce") != null)
                {
                    for (int i = 0; i < _puppetMaster.transform.GetComponentsInChildren<Rigidbody>().Length; i++)
                    {
                        // With a second JumpForce child, horizontal speed is zeroed as well, since
                        // the hips' velocity below then takes x from that child.
                        _puppetMaster.transform.GetComponentsInChildren<Rigidbody>()[i].velocity = new Vector3(_jumpPlaces.Find(_currentJumpPlace + 1 + "/JumpForce").childCount > 1 ? 0 : _puppetMaster.transform.GetComponentsInChildren<Rigidbody>()[i].velocity.x, 0, _puppetMaster.transform.GetComponentsInChildren<Rigidbody>()[i].velocity.z);
                    }
                    _audioSource.PlayOneShot(_clips[0]);
                    // The child names hold speeds: child 0 sets vertical speed and, when present,
                    // child 1 sets horizontal speed. Landing then advances the place while
                    // _isFlying stays true.
                    _hips.velocity = new Vector3(_jumpPlaces.Find(_currentJumpPlace + 1 + "/JumpForce").childCount > 1 ? float.Parse(_jumpPlaces.Find(_currentJumpPlace + 1 + "/JumpForce").GetChild(1).name) : _hips.velocity.x, float.Parse(_jumpPlaces.Find(_currentJumpPlace + 1 + "/JumpForce").GetChild(0).name), _hips.velocity.z);
                    Landing(hit.collider);
                    return;
                }

                // Normal landing: coins are snapshotted here for Death's rewind, the root becomes
                // physical again, and WaitForLanding pins the puppet back to the animation.
                _earnedCoinsStock = GameManager.instance._earnedCoins;

                GameManager.instance.ShowTrickStates();
                _audioSource.PlayOneShot(_clips[1]);

                _rigidbody.isKinematic = false;
                _isFlying = false;
                _animator.SetTrigger("landing");


                _waitForLanding = StartCoroutine(WaitForLanding());
            }
        }

        // Holding the screen spins the hips: the right half of the screen applies negative Z
        // torque and the left half positive. The flip trigger fires once per hold.
        if (Input.GetMouseButton(0))
        {
            if (_isFlipped == false)
            {
                _animator.SetTrigger("flip");
                _isFlipped = true;
            }
            _hips.constraints &= ~RigidbodyConstraints.FreezeRotationZ;
            if (Input.mousePosition.x > Screen.width / 2)
            {
                _hips.AddTorque(new Vector3(0, 0, -_torqueForce));
            }
            else
            {
                _hips.AddTorque(new Vector3(0, 0, _torqueForce));
            }
        }
        else if (Input.GetMouseButtonUp(0))
        {
            _animator.SetTrigger("writhe");
            _isFlipped = false;
        }

        // Compares last frame's angle with this frame's: going from 60 to 95 crosses 90 upward and
        // adds trick 1, while going from 100 to 85 adds trick 0.
        if (_currentAngle < 90 && _currentAngle > 30)
        {
            if (_hips.transform.localEulerAngles.z > 90)
            {
                GameManager.instance.AddTrick(1);
                _audioSource.PlayOneShot(_clips[2]);
            }
        }
        else if (_currentAngle > 90 && _currentAngle < 110)
        {
            if (_hips.transform.localEulerAngles.z < 90)
            {
                GameManager.instance.AddTrick(0);
                _audioSource.PlayOneShot(_clips[2]);
            }
        }
        _currentAngle = _hips.transform.localEulerAngles.z;
    }

    public void PlayLandingSound()
    {
        _audioSource.PlayOneShot(_clips[1]);
    }
    IEnumerator WaitForLanding()
    {
        // Weights move at 3 per second, so pinning back from 0 takes about a third of a second; a
        // death during the blend ends the coroutine.
        while (_puppetMaster.pinWeight < 1)
        {
            if (_isDead)
            {
                yield break;
            }
            _puppetMaster.mappingWeight -= Time.deltaTime * 3f;
            _puppetMaster.pinWeight += Time.deltaTime * 3f;
            yield return null;
        }
        if(_isDead == false)
        {
            _puppetMaster.mappingWeight = 0;

            // If nothing blocks within one unit along the hips' right axis and this place has a
            // spawn point, the player slides toward it by at most 0.3 over 0.3 s; a point 1.0 away
            // moves the player 0.3.
            if (!Physics.Raycast(_hips.transform.position, _hips.transform.right, 1f, _whatIsGround) && _jumpPlaces.Find(_currentJumpPlace + "/SpawnPoint") != null)
            {
                transform.DOMoveX(transform.position.x + Mathf.Clamp(_jumpPlaces.Find(_currentJumpPlace + "/SpawnPoint").transform.position.x - transform.position.x, -0.3f, 0.3f), 0.3f);
            }
        }
        else
        {
            // After a death, the puppet is left fully ragdolled.
            _puppetMaster.mappingWeight = 1;
            _puppetMaster.pinWeight = 0;
        }
      

    }
    public void HideJumpArrow()
    {
        _throwingPointsTransform.gameObject.SetActive(false);
    }
    public void PlayHitSound(bool isFall =false)
    {
        // Skips while any clip is playing. Falls use clip 7, and other hits a random clip from 3
        // to 6, because the integer upper bound is exclusive.
        if(!_audioSource.isPlaying)
        {
            _audioSource.PlayOneShot(_clips[ isFall ? 7 : Random.Range(3, 7) ]);
        }
    }
    public void Death()
    {
        GameManager.instance.ClearTricksList();
        // The player and puppet stay deactivated while their state is reset, and are reactivated
        // at the end.
        gameObject.SetActive(false);
        _jumpArrowTween.Kill();
        _puppetMaster.gameObject.SetActive(false);
        _puppetMaster.mode = RootMotion.Dynamics.PuppetMaster.Mode.Disabled;
        _puppetMaster.state = RootMotion.Dynamics.PuppetMaster.State.Alive;
        // If the player has advanced past the spawn point's place, the places in between are
        // rewound.
        if (_currentSpawnPoint.parent.name != _currentJumpPlace.ToString())
        {
            // _currentJumpPlace steps down together with i. With current 5 and spawn place 3, the
            // loop runs for 5, 4 and 3: each step re-arms place +1 as the landing target on layer
            // 11 and returns place +2 to layer 9 tagged DeathCollider, ending with place 4 armed.
            for (int i = _currentJumpPlace; i >= int.Parse(_currentSpawnPoint.parent.name); i--)
            {
                if (_jumpPlaces.Find((_currentJumpPlace + 1).ToString()) != null)
                {
                    _jumpPlaces.Find((_currentJumpPlace + 1).ToString() + "/Zone").GetComponent<ParticleSystem>().Play();
                    _jumpPlaces.Find((_currentJumpPlace + 1).ToString() + "/Landing").gameObject.layer = 11;
                }
                if (_jumpPlaces.Find((_currentJumpPlace + 2).ToString()) != null)
                {
                    _jumpPlaces.Find((_currentJumpPlace + 2).ToString() + "/Zone").GetComponent<ParticleSystem>().Stop();
                    _jumpPlaces.Find((_currentJumpPlace + 2).ToString() + "/Landing").gameObject.layer = 9;
                    if (_jumpPlaces.Find((_currentJumpPlace + 2).ToString() + "/Landing").gameObject.tag != "LevelEnd")
                    {
                        _jumpPlaces.Find((_currentJumpPlace + 2).ToString() + "/Landing").gameObject.tag = "DeathCollider";
                    }
                }
                // Places without JumpForce were normal landings that stocked coins, so ReduceCoins
                // is called with that stock.
                if (_jumpPlaces.Find(_currentJumpPlace + "/JumpForce") == null)
                {
                    GameManager.instance.ReduceCoins(_earnedCoinsStock);
                }
                // Restores the jump force override of the place being rewound to.
                if(_jumpPlaces.Find(_currentJumpPlace + "/NewJumpForce")!=null)
                {
                    _newJumpForce = float.Parse(_jumpPlaces.Find(_currentJumpPlace + "/NewJumpForce").GetChild(0).name);
                }
                else
                {
                    _newJumpForce = 0;
                }

                _currentJumpPlace--;
            }
            // Snaps to the spawn place's index, since the loop leaves the counter one below it.
            _currentJumpPlace = int.Parse(_currentSpawnPoint.parent.name);
        }
        transform.parent.eulerAngles = new Vector3(0, 90, 0);
        transform.eulerAngles = new Vector3(0, 90, 0);
        transform.position = new Vector3(_currentSpawnPoint.position.x, _currentSpawnPoint.position.y, transform.position.z);
        // The first child's name under CameraPos holds a float, which is passed to MoveCamera
        // along with that transform.
        _cameraController.MoveCamera(_jumpPlaces.Find(_currentSpawnPoint.parent.name + "/CameraPos"), float.Parse(_jumpPlaces.Find(_currentSpawnPoint.parent.name + "/CameraPos").GetChild(0).name));
        _puppetMaster.mode = RootMotion.Dynamics.PuppetMaster.Mode.Active;
        _rigidbody.isKinematic = false;
        _isDead = false;
        _isFlying = false;
        _isFlipped = false;
        _puppetMaster.mappingWeight = 0;
        // The puppet is fully pinned to the animation again, the opposite of what DoJump sets.
        _puppetMaster.pinWeight = 1;
        _hips.maxAngularVelocity = _torqueForce;
        _animator.SetTrigger("reset");
        gameObject.SetActive(true);
        _puppetMaster.gameObject.SetActive(true);
        GameManager.instance.StopRecord();
    }

    public void SetParentToNull()
    {
        transform.parent.parent = null;
    }

    void OnCollisionEnter(Collision collision)
    {
        // Layer 11 marks the armed landing of the next place, set by Landing and by Death.
        if (collision.collider.gameObject.layer == 11)
        {
            Landing(collision.collider);
        }
    }

    public void Landing(Collider collider)
    {
        // Each landing advances one place, and the collider moves to layer 9 so it cannot trigger
        // Landing again.
        _currentJumpPlace++;
        collider.gameObject.layer = 9;
        // Parenting the grandparent to the landing ties the player to it, and StayingController
        // watches that object's tilt.
        transform.parent.parent = collider.transform;
        if(_jumpPlaces.Find(_currentJumpPlace + "/NewJumpForce")!=null)
        {
            _newJumpForce = float.Parse(_jumpPlaces.Find(_currentJumpPlace + "/NewJumpForce").GetChild(0).name);
        }
        else
        {
            _newJumpForce = 0;
        }


        if (_currentJumpPlace > 0)
        {
            _jumpPlaces.Find(_currentJumpPlace + "/Zone").GetComponent<ParticleSystem>().Stop();
        }

        // A place with a SpawnPoint becomes Death's respawn target, and its zone object is
        // destroyed after 2 s.
        if (_jumpPlaces.Find(_currentJumpPlace + "/SpawnPoint") != null)
        {
            _isOnSpawningPoint = true;
            if (_currentJumpPlace > 0)
            {
                Destroy(_jumpPlaces.Find(_currentJumpPlace + "/Zone").gameObject, 2f);
            }

            _currentSpawnPoint = _jumpPlaces.Find(_currentJumpPlace + "/SpawnPoint");
        }
        else
        {
            _isOnSpawningPoint = false;
        }

        // Arms the next place: its zone effect plays and its landing moves to layer 11, tagged
        // Finish unless it is the level end.
        if (_jumpPlaces.Find((_currentJumpPlace + 1).ToString()) != null)
        {
            _jumpPlaces.Find((_currentJumpPlace + 1).ToString() + "/Zone").GetComponent<ParticleSystem>().Play();
            _jumpPlaces.Find((_currentJumpPlace + 1).ToString() + "/Landing").gameObject.layer = 11;
            if (_jumpPlaces.Find((_currentJumpPlace + 1).ToString() + "/Landing").gameObject.tag != "LevelEnd")
            {
                _jumpPlaces.Find((_currentJumpPlace + 1).ToString() + "/Landing").gameObject.tag = "Finish";
            }
        }

        // A LevelEnd child completes the level; without a Stop child under it, the player runs on
        // using root motion.
        if (_jumpPlaces.Find(_currentJumpPlace + "/LevelEnd") != null)
        {
            if (_jumpPlaces.Find(_currentJumpPlace + "/LevelEnd/Stop") == null)
            {
                _animator.SetTrigger("run");
            }
            _animator.applyRootMotion = true;
            GameManager.instance.CompleteLevel();
        }
        _cameraController.MoveCamera(_jumpPlaces.Find(_currentJumpPlace + "/CameraPos"), float.Parse(_jumpPlaces.Find(_currentJumpPlace + "/CameraPos").GetChild(0).name));
        // Ends the recording that DoJump started.
        GameManager.instance.StopRecord();
        _isFlipped = false;
    }
}
