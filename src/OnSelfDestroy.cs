/*
 * Destroys the GameObject assigned to TargetToDestroy when SelfDestroy is called.
 */
using UnityEngine;

public class OnSelfDestroy : MonoBehaviour {

	public UnityEngine.GameObject TargetToDestroy;

	public void SelfDestroy()
	{
		GameObject.Destroy(TargetToDestroy);
	}

}
