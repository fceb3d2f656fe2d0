/*
 * Swaps paired eyebrow textures on the eyebrowR and eyebrowL child meshes and offsets the object
 * vertically from its Start position, so SetHeight relies on Start having run.
 */
using System.Collections.Generic;
using UnityEngine;

public class FaceTexModifier : MonoBehaviour
{
    [SerializeField] private List<Texture2D> eyebrowRTextures;
    [SerializeField] private List<Texture2D> eyebrowLTextures;
    [SerializeField] private int currentEyebrowIndex;
    Vector3 initialPosition;

    private void Update()
    {
    }

    public void SetHeight(float height)
    {
        transform.position = new Vector3(initialPosition.x, initialPosition.y + height, initialPosition.z);
    }

    public void SwapEyebrows()
    {
        Debug.Log("swapping eyebrows...");
        // Wraps by the left list's count: with three textures, index 2 becomes 0; the right list
        // needs as many entries.
        currentEyebrowIndex = (currentEyebrowIndex + 1) % eyebrowLTextures.Count;
        transform.Find("eyebrowR").GetComponent<MeshRenderer>().materials[0].mainTexture = eyebrowRTextures[currentEyebrowIndex];
        transform.Find("eyebrowL").GetComponent<MeshRenderer>().materials[0].mainTexture = eyebrowLTextures[currentEyebrowIndex];
    }

    private void Start()
    {
        initialPosition = transform.position;
        // Only TextureEditor restarts at index 0.
        if(name == "TextureEditor")
        {
            currentEyebrowIndex = 0;
        }
    }
}
