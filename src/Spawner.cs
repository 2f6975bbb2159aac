using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps a circle prefab reference and a circle list. Update does nothing.
/// </summary>
public class Spawner : MonoBehaviour
{
    public GameObject myCircle;
    public List<GameObject> circles;


    // Update is called once per frame
    void Update()
    {
        
    }
}
