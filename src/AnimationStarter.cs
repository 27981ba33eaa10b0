/*
 * MonoBehaviour whose Start and Update hooks are both empty, so it adds no behavior.
 */
using UnityEngine;

public class AnimationStarter : MonoBehaviour
{
    void Start()
    {

    }
    
    void Update()
    {
    
    }
}
