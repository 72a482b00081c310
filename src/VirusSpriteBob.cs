/*
 * Bobs the object up and down around its starting local position with a random phase per instance,
 * and rocks its Z rotation at 0.7 times the bob rate. Rotation has no random phase, so all
 * instances rock in step.
 */
using UnityEngine;

public class VirusSpriteBob : MonoBehaviour
{
    [SerializeField] private float bobSpeed = 3f;
    [SerializeField] private float bobAmount = 0.1f;
    [SerializeField] private float rotationWobble = 5f;
    
    private Vector3 startPosition;
    private float randomOffset;
    
    private void Start()
    {
        startPosition = transform.localPosition;
        randomOffset = Random.Range(0f, Mathf.PI * 2);
    }
    
    private void Update()
    {
        float yOffset = Mathf.Sin((Time.time + randomOffset) * bobSpeed) * bobAmount;
        transform.localPosition = startPosition + new Vector3(0, yOffset, 0);
        
        float rotationZ = Mathf.Sin(Time.time * bobSpeed * 0.7f) * rotationWobble;
        transform.localRotation = Quaternion.Euler(0, 0, rotationZ);
    }
}
