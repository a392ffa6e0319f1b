/*
 * Moves its object at a constant velocity for the first renderDuration seconds of each
 * loopDuration cycle and then leaves it at rest. When loop is set, it snaps the object back to its
 * start and turns the trail on again.
 */
using UnityEngine;

public class MoveThis : MonoBehaviour
{
    public float translationSpeedX = 0.0f;
    public float translationSpeedY = 0.0f;
    public float translationSpeedZ = 0.0f;
    public bool loop;
    public float loopDuration = 3.0f;
    public float renderDuration = 2.0f;
    public TrailRenderer trail;
    public bool local;
    Transform m_Trans;
    Vector3 m_InitPos;

    float _duration;

    void Start()
    {
        m_Trans = transform;
        m_InitPos = m_Trans.position;
        _duration = loopDuration;
    }

    void Update()
    {        
        if (_duration > 0)
        {
            _duration -= Time.deltaTime;
            
            // The trail turns off trail.time after movement stops. For example, with loop 3,
            // render 2 and trail 0.5, the object moves until 2s, the trail turns off after 2.5s
            // and the reset comes at 3s.
            if (_duration < loopDuration - renderDuration - trail.time && trail.enabled)
            {
                trail.enabled = false;
            }

            if (_duration > loopDuration - renderDuration)
            {                
                // Space.Self moves the object along its own rotated axes.
                if (local)
                {
                    m_Trans.Translate(new Vector3(translationSpeedX, translationSpeedY, translationSpeedZ) * Time.deltaTime, Space.Self);
                }
                else
                {
                    m_Trans.Translate(new Vector3(translationSpeedX, translationSpeedY, translationSpeedZ) * Time.deltaTime, Space.World);
                }
            }
        }

        if (loop && _duration <= 0)
        {
            m_Trans.position = m_InitPos;
            _duration = loopDuration;
            trail.enabled = true;
        }
    }
}
