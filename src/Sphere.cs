/*
 * Destroys its own GameObject after 100 seconds of accumulated frame time, or once it has hit
 * objects named "Sphere(Clone)" more than three times.
 */
using UnityEngine;

public class Sphere : MonoBehaviour
{
	private float time;
	private float hit;
	private float maxTime=100;
	private float maxHit=3;

	// Use this for initialization
	void Start ()
	{
		hit=0;
	}
	
	// Update is called once per frame
	void Update ()
	{
		time+=Time.deltaTime;
		if(time > maxTime){
			Destroy(gameObject);
		}
		if(hit > maxHit){
			Destroy(gameObject);
		}
	}

	void OnCollisionEnter(Collision collision){
		ContactPoint contact = collision.contacts[0];
		if((contact.otherCollider).name.Equals ("Sphere(Clone)")){
			hit+=1;
		}
	}
}
