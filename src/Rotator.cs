/*
 * Spins its transform about local X, Y and Z at speeds, in degrees per second, picked once in
 * Start from each min-max range; by default only Z turns, at -10 to -5. If all three speeds come
 * out 0 the component disables itself so Update stops running.
 */
using UnityEngine;

public class Rotator : MonoBehaviour
{
    public float speedXmin;
    public float speedXmax;
    public float speedYmin;
    public float speedYmax;
    public float speedZmin = -10f;
    public float speedZmax = -5f;

    private float m_speedX;
    private float m_speedY;
    private float m_speedZ;

    void Start()
    {
        m_speedX = SetSpeed(speedXmin, speedXmax);
        m_speedY = SetSpeed(speedYmin, speedYmax);
        m_speedZ = SetSpeed(speedZmin, speedZmax);
        if ((m_speedX == 0) && (m_speedY == 0) && (m_speedZ == 0))
        {
            enabled = false;
        }
    }
    
    void Update()
    {
        Vector3 angles = transform.localEulerAngles;
        angles.x += m_speedX * Time.deltaTime;
        angles.y += m_speedY * Time.deltaTime;
        angles.z += m_speedZ * Time.deltaTime;
        transform.localEulerAngles = angles;
    }

    /// <summary>
    /// Returns minValue when the range is empty or inverted; e.g. min 0 and max 0 gives 0.
    /// </summary>
    private float SetSpeed(float minValue, float maxValue)
    {
        if (maxValue > minValue)
        {
            return Random.Range(minValue, maxValue);
        }
        else
        {
            return minValue;
        }
    }
}
