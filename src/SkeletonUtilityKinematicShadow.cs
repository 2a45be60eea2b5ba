/*
 * The shadow is built in Start by cloning this GameObject. The clone keeps the joints, rigidbodies
 * and colliders, while the original hierarchy loses them. Shadow bones that have a Rigidbody are
 * paired with original bones by boneName in shadowTable. Each FixedUpdate moves the shadow root's
 * Rigidbody to this object's pose, then copies every paired shadow bone's local position and
 * rotation onto its original bone.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary> 
/// Generates a shadow of the skeleton at the specified position.
/// </summary>
public class SkeletonUtilityKinematicShadow : MonoBehaviour {
	public Transform parent;
	Dictionary<Transform, Transform> shadowTable;
	GameObject shadowRoot;
	public bool hideShadow = true;
	
	void Start () {
		shadowRoot = (GameObject)Instantiate(gameObject);
		if (hideShadow)
			shadowRoot.hideFlags = HideFlags.HideInHierarchy;
		
		if (parent == null) {
			shadowRoot.transform.parent = transform.root;
		} else {
			shadowRoot.transform.parent = parent;
		}
		
		shadowTable = new Dictionary<Transform, Transform>();
		
		// Removing the copied component from the clone keeps the clone from running this setup
		// again.
		Destroy(shadowRoot.GetComponent<SkeletonUtilityKinematicShadow>());
		shadowRoot.transform.position = transform.position;
		shadowRoot.transform.rotation = transform.rotation;
		
		Vector3 localRight = transform.TransformPoint(Vector3.right);
		// This is the world-space length of one local x unit; under a parent scaled by 2 it gives
		// 2.
		float scale = Vector3.Distance(transform.position, localRight);
		
		shadowRoot.transform.localScale = Vector3.one;
		Joint[] joints = shadowRoot.GetComponentsInChildren<Joint>();
		foreach (Joint j in joints) {
			// The shadow root is reset to unit scale, so each connectedAnchor is multiplied by
			// that factor.
			j.connectedAnchor *= scale;
		}
		
		// GetComponentsInChildren also returns components on this object itself, so the root loses
		// its physics too.
		Joint[] childJoints = GetComponentsInChildren<Joint>();
		foreach (Joint j in childJoints) {
			Destroy(j);
		}
		
		Rigidbody[] childrenRigidbodies = GetComponentsInChildren<Rigidbody>();
		foreach (Rigidbody r in childrenRigidbodies) {
			Destroy(r);
		}
		
		Collider[] childrenColliders = GetComponentsInChildren<Collider>();
		foreach (Collider c in childrenColliders) {
			Destroy(c);
		}
		
		SkeletonUtilityBone[] utilBones = shadowRoot.GetComponentsInChildren<SkeletonUtilityBone>();
		SkeletonUtilityBone[] masterUtilBones = GetComponentsInChildren<SkeletonUtilityBone>();

		foreach (SkeletonUtilityBone b in masterUtilBones) {
			// The bone on this root object is skipped because the shadow root follows it in
			// FixedUpdate instead.
			if (b.gameObject == this.gameObject) continue;
			
			foreach (SkeletonUtilityBone sb in utilBones) {
				if (sb.gameObject.GetComponent<Rigidbody>() == null) continue;
				
				if (sb.boneName == b.boneName) {
					// Key is the shadow bone and value the original; two original bones matching
					// the same shadow bone would make Add throw.
					shadowTable.Add(sb.transform, b.transform);
					break;
				}
			}
		}
		
		foreach (SkeletonUtilityBone b in utilBones) {
			Destroy(b);
		}
	}
	
	void FixedUpdate () {
		// The shadow root must have a Rigidbody, which is fetched again on every physics step.
		shadowRoot.GetComponent<Rigidbody>().MovePosition(transform.position);
		shadowRoot.GetComponent<Rigidbody>().MoveRotation(transform.rotation);


		foreach (KeyValuePair<Transform, Transform> r in shadowTable) {
			// Data flows from shadow to original, so the original bones follow the physics-driven
			// shadow bones.
			r.Value.localPosition = r.Key.localPosition;
			r.Value.localRotation = r.Key.localRotation;
		}
	}
	
}
