using UnityEngine;

/// <summary>
/// Plain component that only carries flowableMaterialValue, which defaults to 0.
/// </summary>
public class FlowableObject : MonoBehaviour
{
    public float flowableMaterialValue = 0.0f;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
