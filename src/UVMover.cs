/*
 * Shifts the material's main texture offset by -0.19 in U per second while the renderer is
 * enabled.
 */
using UnityEngine;

public class UVMover : MonoBehaviour
{
    private Vector2 m_speed;

    void Start()
    {
        m_speed = new Vector2(-0.19f, 0f);
    }

    void Update()
    {
        if (renderer.enabled)
        {
            renderer.material.mainTextureOffset += m_speed * Time.deltaTime;
        }
    }
}
