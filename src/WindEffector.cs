using UnityEngine;

/// <summary>
/// Component carrying a flowable material value and a we value, both starting at 0.
/// </summary>
public class WindEffector : MonoBehaviour
{
    public float flowableMaterialValue = 0.0f;
    public float we = 0.0f;
    public const float maxWe = 0.005f;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
