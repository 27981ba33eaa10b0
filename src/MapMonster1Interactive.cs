/*
 * Makes a map object react to a click, or to moving down past z = -2, with a hammer strike
 * followed by a shake. OnMouseDown runs the sequence only when three conditions hold: the object
 * has no running tween, it sits at negative z, and CommonSpace reports no map animation or
 * progress display. The hammer is built from the prefab on first use and reused afterwards.
 */
using UnityEngine;
using System;

public class MapMonster1Interactive : MonoBehaviour
{
    /// <summary>
    /// Update fires the reaction each time z goes from above this value to at or below it. Because
    /// m_z starts at 0, an object already at -2 or lower triggers on its first frame.
    /// </summary>
    const float Z = -2.0f;
   
    public GameObject inventoryHammerPrefab = null;
    private GameObject m_inventoryHammer = null;
    private float m_z = 0.0f;
    
    void Update()
    {
        float saveZ = m_z;
        m_z = transform.position.z;
        
        if( saveZ > Z && m_z <= Z ){
            OnMouseDown();
        }
    }

    void OnMouseDown()
    {
        if( !LeanTween.isTweening( gameObject ) ){
            Vector3 p = transform.position;
            if( p.z < 0.0f ){
                if( !CommonSpace.instance.isMapAnimateToCurrent && !CommonSpace.instance.isMapShowProgress ){
                    MakeInventoryHammer();
                    
                    float delay = 0.56f;
                    
                    if( m_inventoryHammer != null ){
                        Vector3 lp = m_inventoryHammer.transform.localPosition;
                        float hammerPositionY = lp.y;
                        lp.y = -0.5f;
                        m_inventoryHammer.transform.localPosition = lp;
                        // The hammer rises from y -0.5 back to the y it held over 0.4 s. That y is
                        // 1.2 after MakeInventoryHammer.
                        LeanTween.moveLocalY( m_inventoryHammer, hammerPositionY, 0.4f );
                        m_inventoryHammer.SetActive( true );
                        m_inventoryHammer.GetComponentInChildren<Animator>().SetTrigger( "boom" );
                        // At 0.56 s the hammer sound plays and the hammer is hidden again.
                        LeanTween.delayedCall( delay, delegate() {
                            CommonSpace.instance.audioSound.Hammer();
                            if( m_inventoryHammer != null ){
                                m_inventoryHammer.SetActive( false );
                            }
                        } );
                    } else {
                        // Without a hammer, no punch runs and the shake starts at once.
                        delay = 0.0f;
                    }
                    
                    if( delay > 0.0f ){
                        LeanTween.moveLocalY( gameObject, -0.1f, 0.6f ).setEase( LeanTweenType.punch ).setDelay( delay );
                        // The shake waits 0.3 s longer than the punch, so it starts 0.86 s after
                        // the click when a hammer exists.
                        delay += 0.3f;
                    }
                    
                    Quaternion startRot = transform.localRotation;
                    float startRotY = transform.localEulerAngles.y;
                    // Shakes toward a turn of 5 to 59 degrees past the start angle (the integer
                    // Range excludes 60) for four loops. It then restores the start rotation and
                    // plays the animation component.
                    LeanTween.rotateLocal( gameObject, Vector3.up * (startRotY + UnityEngine.Random.Range(5, 60)), 0.1f ).setDelay( delay ).setEase( LeanTweenType.easeShake ).setLoopCount( 4 ).setLoopClamp().setOnComplete( delegate(object x) {
                        transform.localRotation = startRot;
                        animation.Play();
                    } );
                    
                    LeanTween.delayedCall(  delay, delegate() {
                        CommonSpace.instance.audioSound.MapMonsterShake();
                    } );
                }
            }
        }
    }
    
    void MakeInventoryHammer()
    {
        if( m_inventoryHammer == null  && inventoryHammerPrefab != null ){
            m_inventoryHammer = Instantiate( inventoryHammerPrefab ) as GameObject;
            // Parented to the monster's parent rather than the monster, so the monster's own
            // tweens do not move it.
            m_inventoryHammer.transform.parent = transform.parent;
            m_inventoryHammer.transform.localPosition = new Vector3( 0.0f, 1.2f, 0.0f );
            m_inventoryHammer.transform.localRotation = Quaternion.identity;
            m_inventoryHammer.SetActive( false );
        }
    }
        
}
