/*
 * Animates a child transform named "coin" in a mode chosen through the animationType property.
 * Start finds the child, records its local rotation and applies startAnimationType through the
 * setter, so the first mode also gets its random speeds. Update turns the child each frame for
 * Rotate, RotateZ and RotateRandom, while Shake runs entirely as a LeanTween loop started in the
 * setter. Each mode change cancels the child's tweens first, so a Shake loop stops when another
 * mode is set.
 */
using System;
using UnityEngine;

public class Coin : MonoBehaviour {

    public CoinAnimationType startAnimationType;

    private float m_rotateRandomSpeedX;
    private float m_rotateRandomSpeedY;
    private float m_rotateRandomSpeedZ;
    private float m_shakeAngle;
    private float m_shakeSpeed;

    private float m_angle;

    private float m_rotationZSpeed;

    private CoinAnimationType m_animationType;
    private Transform m_coin;
    private Quaternion m_startRotation;

    public float rotationSpeed = 30.0f;
    public float randomRotationSpeedMax = 980.0f;
    public float shakeAngleMax = 5.0f;
    public float shakeSpeedMax = 10.0f;

    void Start() {
        m_coin = transform.Find("coin");
        m_startRotation = m_coin.localRotation;
        animationType = startAnimationType;
    }

    /// <summary>
    /// Speeds are in degrees per second, scaled by Time.deltaTime; Shake and any other mode do
    /// nothing here.
    /// </summary>
    void Update() {

        switch (m_animationType) {

            case CoinAnimationType.Rotate:

                Rotate();

                break;

            case CoinAnimationType.RotateZ:

                RotateZ();

                break;

            case CoinAnimationType.RotateRandom:

                RotateRandom();

                break;

            default:

                break;
        }
    }

    public CoinAnimationType animationType {
        get {
            return m_animationType;
        }
        // The setter dereferences m_coin, so it can only work once Start has found the child.
        set {
            m_animationType = value;

            LeanTween.cancel(m_coin.gameObject);

            switch (m_animationType) {

                case CoinAnimationType.RotateZ:

                    // Picks between half and all of rotationSpeed; with the default 30 that is 15
                    // to 30 degrees per second.
                    m_rotationZSpeed = rotationSpeed * UnityEngine.Random.Range(0.5f, 1.0f);

                    break;

                case CoinAnimationType.RotateRandom:

                    // Each axis gets its own speed, 490 to 980 degrees per second with the default
                    // maximum.
                    m_rotateRandomSpeedX = randomRotationSpeedMax * UnityEngine.Random.Range(0.5f, 1.0f);
                    m_rotateRandomSpeedY = randomRotationSpeedMax * UnityEngine.Random.Range(0.5f, 1.0f);
                    m_rotateRandomSpeedZ = randomRotationSpeedMax * UnityEngine.Random.Range(0.5f, 1.0f);

                    break;

                case CoinAnimationType.Shake:

                    m_shakeAngle = shakeAngleMax * UnityEngine.Random.Range(0.5f, 1.0f);
                    m_shakeSpeed = shakeSpeedMax * UnityEngine.Random.Range(0.5f, 1.0f);

                    ResetRotation();

                    Vector3 move = m_coin.localEulerAngles;
                    move.y -= m_shakeSpeed;
                    m_coin.localEulerAngles = move;

                    // Tweens toward a y angle of twice the shake angle over that doubled angle
                    // divided by the speed, ping-ponging forever; angle 4 and speed 8 give 1
                    // second swings toward 8 degrees.
                    LeanTween.rotateLocal(m_coin.gameObject, new Vector3(0, m_shakeAngle * 2.0f), m_shakeAngle * 2.0f / m_shakeSpeed).setEase(LeanTweenType.easeInOutSine).setRepeat(-1).setLoopPingPong();

                    break;

                default:

                    break;
            }
        }
    }

    public void ResetRotation() {
        m_coin.localRotation = m_startRotation;
    }

    void Rotate() {
        m_coin.Rotate(Vector3.down, Time.deltaTime * rotationSpeed);
    }

    void RotateZ() {
        m_coin.Rotate(Vector3.back, Time.deltaTime * m_rotationZSpeed);
    }

    void RotateRandom() {

        m_coin.Rotate(Vector3.right, Time.deltaTime * m_rotateRandomSpeedX);
        m_coin.Rotate(Vector3.forward, Time.deltaTime * m_rotateRandomSpeedZ);
        m_coin.Rotate(Vector3.down, Time.deltaTime * m_rotateRandomSpeedY);
    }
}
