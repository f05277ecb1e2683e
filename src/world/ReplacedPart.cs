/*
 * Holds a Part object reference on a component that switches itself off at Start.
 */
using UnityEngine;

namespace world
{
  public class ReplacedPart : MonoBehaviour
  {
    public GameObject Part; 
    
    private void Start()
    {
      enabled = false;
      useGUILayout = false;
    }
  }
}
