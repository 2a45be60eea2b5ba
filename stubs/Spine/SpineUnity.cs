// Stand-in for the Spine runtime's Unity components (spine-unity 2.x), a Unity plug-in absent here.
using UnityEngine;
using Spine;

/// <summary>
/// Holds the skeleton. There is no skeleton data asset here: every renderer gets an empty
/// skeleton whose animations all exist (see SkeletonAnimation.animationLength).
/// </summary>
[RequireComponent(typeof(MeshRenderer))]
public class SkeletonRenderer : MonoBehaviour {
	public Skeleton skeleton;
	internal SkeletonData skeletonData;

	public virtual void Awake () {
		Reset();
	}

	/// <summary>Rebuilds the skeleton in its setup pose, as 2.x does.</summary>
	public virtual void Reset () {
		skeletonData = new SkeletonData { owner = this as SkeletonAnimation };
		skeleton = new Skeleton(skeletonData);
	}
}

/// <summary>
/// Plays AnimationName on track 0 and advances its AnimationState on the game clock, in its own
/// Update, so a disabled component, an inactive object or timeScale 0 stops it.
/// </summary>
public class SkeletonAnimation : SkeletonRenderer {
	public Spine.AnimationState state;
	public bool loop;
	/// <summary>The duration in seconds of every animation of this skeleton (a prefab value).</summary>
	public float animationLength = 1f;
	[SerializeField] private string _animationName;

	public string AnimationName {
		// What track 0 plays, or played last (a cleared track leaves its last pose).
		get { return state == null || state.lastName0 == null ? _animationName : state.lastName0; }
		set {
			if (_animationName == value) return;
			_animationName = value;
			if (state == null) return; // Not awake yet: Reset plays it.
			if (string.IsNullOrEmpty(value))
				state.ClearTrack(0);
			else
				state.SetAnimation(0, value, loop);
		}
	}

	/// <summary>A fresh skeleton and a NEW AnimationState, so handlers on the old one are dropped.</summary>
	public override void Reset () {
		base.Reset();
		state = new Spine.AnimationState(new AnimationStateData(skeletonData));
		if (!string.IsNullOrEmpty(_animationName)) state.SetAnimation(0, _animationName, loop);
	}

	public virtual void Update () {
		if (state != null) state.Update(Time.deltaTime);
	}
}

/// <summary>A transform that follows (or drives) one bone; only its bone name is used here.</summary>
public class SkeletonUtilityBone : MonoBehaviour {
	public string boneName;
}

namespace Spine.Unity {
	// spine-unity 3.x moved the components here; 2.x code may already import the namespace.
	internal class NamespaceMarker {
	}
}
