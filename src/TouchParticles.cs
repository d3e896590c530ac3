/*
 * Spawns a particle effect on the canvas at the press point for each new first touch or mouse
 * press, and removes it when its start lifetime ends.
 */
using UnityEngine;

public class TouchParticles : MonoBehaviour {
	
	public Canvas myCanvas;
    public GameObject particlesAsset;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		if (myCanvas != null)
        {
            if ((Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began) || Input.GetMouseButtonDown(0))
            {
                Vector2 localPoint;
                // Input.mousePosition is used for touches too; the point goes through canvas local
                // space to world space.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(myCanvas.transform as RectTransform, Input.mousePosition, myCanvas.worldCamera, out localPoint); //out localPoint is a Vector2
                Vector3 theTransformPoint = myCanvas.transform.TransformPoint(localPoint);
    
                GameObject particlesObject = GameObject.Instantiate(particlesAsset);
                ParticleSystem p = particlesObject.GetComponent<ParticleSystem>();
                p.gameObject.transform.position = theTransformPoint;
                // Only the constant part of startLifetime sets the delay.
                Destroy(p.gameObject, p.main.startLifetime.constant);
            }
		}
	}
}
