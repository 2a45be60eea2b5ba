// Stand-in for the Spine runtime's skeleton model (spine-csharp 2.1), a Unity plug-in absent here.
using System.Collections.Generic;

namespace Spine {
	/// <summary>The bones built from the skeleton data, and the slot attachments that were set.</summary>
	public class Skeleton {
		internal SkeletonData data;
		internal ExposedList<Bone> bones = new ExposedList<Bone>();
		internal Dictionary<string, string> attachments = new Dictionary<string, string>(); // slot → attachment

		public Skeleton (SkeletonData data) {
			this.data = data;
			for (int i = 0; i < data.bones.Count; i++)
				bones.Add(new Bone(data.bones.Items[i]));
		}

		/// <summary>Bones back to their BoneData, and slots to their setup attachments.</summary>
		public void SetToSetupPose () {
			for (int i = 0; i < bones.Count; i++)
				bones.Items[i].SetToSetupPose();
			SetSlotsToSetupPose();
		}

		/// <summary>Slots go back to their setup attachments, so the recorded ones are forgotten.</summary>
		public void SetSlotsToSetupPose () {
			attachments.Clear();
		}

		public void SetAttachment (string slotName, string attachmentName) {
			attachments[slotName] = attachmentName;
		}
	}

	public class Bone {
		internal BoneData data;
		internal float x, y, rotation, scaleX, scaleY;

		public Bone (BoneData data) {
			this.data = data;
			SetToSetupPose();
		}

		public void SetToSetupPose () {
			x = data.x;
			y = data.y;
			rotation = data.rotation;
			scaleX = data.scaleX;
			scaleY = data.scaleY;
		}
	}

	public class BoneData {
		internal string name;
		internal float x, y, rotation, scaleX = 1, scaleY = 1;

		public BoneData (string name) {
			this.name = name;
		}
	}

	/// <summary>A list whose backing array is open to the runtime.</summary>
	public class ExposedList<T> {
		public T[] Items = new T[4];
		public int Count;

		public void Add (T item) {
			if (Count == Items.Length) System.Array.Resize(ref Items, Count * 2);
			Items[Count++] = item;
		}
	}

	// Only named by the runtime fragments in src/Spine; nothing here fills them.
	public class Event { }
	public class Skin { }
	public class AtlasPage { }
	public class RegionAttachment { }
	public class MeshAttachment { }
	public class SkinnedMeshAttachment { }
	public class BoundingBoxAttachment { }
}
