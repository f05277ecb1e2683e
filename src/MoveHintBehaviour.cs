/*
 * Fades a short-lived hint object in and out by driving "_NormalizedTime" and "_Intensity" on
 * per-renderer material copies, and destroys the object LifeTime seconds after Start.
 */
using UnityEngine;
using System.Collections.Generic;

public class MoveHintBehaviour : MonoBehaviour
{
    public float LifeTime = 1; // seconds
    private const float FADE_TIME = .1f;

    List<Material> m_materials;

    float m_initTime = 0;
    float m_fadeOutTime = 0;

    // Use this for initialization
    void Start()
    {
        useGUILayout = false;
        GameObject.Destroy(gameObject, LifeTime);

        // Fade-out begins FADE_TIME before the scheduled destroy, so with LifeTime 1 it starts at
        // 0.9 s.
        m_initTime = Time.fixedTime;
        m_fadeOutTime = m_initTime + LifeTime - FADE_TIME;

        var chilren = gameObject.GetComponentsInChildren<MeshRenderer>();
        m_materials = new List<Material>();
        foreach (var mr in chilren)
        {
            // Reading renderer.material yields a per-renderer instance, which is why OnDestroy
            // destroys each one.
            m_materials.Add(mr.material);
        }
    }

    void OnDestroy()
    {
        foreach (var mat in m_materials)
            Destroy(mat);
        m_materials.Clear();
        m_materials = null;
    }

    void Update()
    {
        var t = (Time.fixedTime - m_initTime) / LifeTime;
        var it = (Time.fixedTime - m_initTime) / FADE_TIME;
        it = Mathf.Clamp01(it);
        var ot = (Time.fixedTime - m_fadeOutTime) / FADE_TIME;
        // Lerp clamps ot, so it2 stays 1 until fade-out starts and falls to 0 by destruction; at
        // 0.95 s with LifeTime 1 it is 0.5.
        var it2 = Mathf.Lerp(1, 0, ot);

        foreach (var mat in m_materials)
        {
            mat.SetFloat("_NormalizedTime", t);
            mat.SetFloat("_Intensity", it * it2);
        }
    }    
}
