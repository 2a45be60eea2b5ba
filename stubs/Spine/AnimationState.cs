// Stand-in for the Spine runtime's animation playback (spine-csharp 2.1), a Unity plug-in absent here.
using System.Collections.Generic;

namespace Spine {
	/// <summary>
	/// Tracks of entries played on the clock given to Update. Events: End when an entry is
	/// replaced or cleared (GetCurrent still returns it), Start once the new entry is current,
	/// Complete at the end of a non-looping entry and at each loop boundary of a looping one.
	/// The first argument of every event is this state.
	/// </summary>
	public class AnimationState {
		public delegate void StartEndDelegate (AnimationState state, int trackIndex);
		public delegate void CompleteDelegate (AnimationState state, int trackIndex, int loopCount);

		public event StartEndDelegate Start, End;
		public event CompleteDelegate Complete;

		private readonly AnimationStateData data;
		private readonly List<TrackEntry> tracks = new List<TrackEntry>();
		internal string lastName0; // the name of the last entry made current on track 0

		public AnimationStateData Data { get { return data; } }

		public AnimationState (AnimationStateData data) {
			this.data = data ?? new AnimationStateData(new SkeletonData());
		}

		public void Update (float delta) {
			// Handlers may add tracks, set animations or reset the owner, so nothing is cached.
			for (int i = 0; i < tracks.Count; i++) {
				TrackEntry current = tracks[i];
				if (current == null) continue;
				float lastTime = current.lastTime, time = current.time + delta, end = current.endTime;
				current.time = time;
				current.lastTime = time;
				bool completed = current.loop
					? end > 0 && (int)(time / end) > (int)((lastTime < 0 ? 0 : lastTime) / end)
					: lastTime < end && time >= end;
				if (completed) {
					if (Complete != null) Complete(this, i, end > 0 ? (int)(time / end) : 1);
					if (i >= tracks.Count || tracks[i] != current) continue; // A handler replaced or cleared it.
				}
				TrackEntry next = current.next;
				if (next != null) {
					if (time - next.delay >= 0) {
						next.time = time - next.delay;
						SetCurrent(i, next);
					}
				} else if (!current.loop && time >= end) {
					ClearTrack(i);
				}
			}
		}

		public void ClearTracks () {
			for (int i = 0; i < tracks.Count; i++)
				ClearTrack(i);
			tracks.Clear();
		}

		public void ClearTrack (int trackIndex) {
			if (trackIndex < 0 || trackIndex >= tracks.Count) return;
			TrackEntry current = tracks[trackIndex];
			if (current == null) return;
			RaiseEnd(trackIndex, current);
			if (trackIndex < tracks.Count && tracks[trackIndex] == current) tracks[trackIndex] = null;
		}

		public TrackEntry SetAnimation (int trackIndex, string animationName, bool loop) {
			return SetAnimation(trackIndex, data.skeletonData.FindAnimation(animationName), loop);
		}

		/// <summary>Replaces the current entry and drops the entries queued after it.</summary>
		public TrackEntry SetAnimation (int trackIndex, Animation animation, bool loop) {
			TrackEntry current = ExpandToIndex(trackIndex);
			if (current != null) current.next = null;
			TrackEntry entry = new TrackEntry(animation, loop);
			SetCurrent(trackIndex, entry);
			return entry;
		}

		public TrackEntry AddAnimation (int trackIndex, string animationName, bool loop, float delay) {
			return AddAnimation(trackIndex, data.skeletonData.FindAnimation(animationName), loop, delay);
		}

		/// <summary>
		/// Queues after the last entry of the track. The delay counts from the start of the entry
		/// before it; a delay &lt;= 0 is added to that entry's end. On an empty track it plays now.
		/// </summary>
		public TrackEntry AddAnimation (int trackIndex, Animation animation, bool loop, float delay) {
			TrackEntry entry = new TrackEntry(animation, loop);
			TrackEntry last = ExpandToIndex(trackIndex);
			if (last == null) {
				SetCurrent(trackIndex, entry);
				return entry;
			}
			while (last.next != null)
				last = last.next;
			last.next = entry;
			entry.delay = delay <= 0 ? delay + last.endTime : delay;
			return entry;
		}

		public TrackEntry GetCurrent (int trackIndex) {
			return trackIndex >= 0 && trackIndex < tracks.Count ? tracks[trackIndex] : null;
		}

		private TrackEntry ExpandToIndex (int index) {
			while (tracks.Count <= index)
				tracks.Add(null);
			return tracks[index];
		}

		private void SetCurrent (int index, TrackEntry entry) {
			TrackEntry current = ExpandToIndex(index);
			if (current != null) RaiseEnd(index, current);
			ExpandToIndex(index); // An End handler may have cleared the tracks.
			tracks[index] = entry;
			if (index == 0 && entry.animation != null) lastName0 = entry.animation.name;
			if (Start != null) Start(this, index);
		}

		// An entry ends once, even when an End handler clears or replaces the track again.
		private void RaiseEnd (int index, TrackEntry entry) {
			if (entry.ended) return;
			entry.ended = true;
			if (End != null) End(this, index);
		}
	}

	public class TrackEntry {
		internal Animation animation;
		internal TrackEntry next;
		internal float time, lastTime = -1, endTime, delay;
		internal bool loop, ended;

		internal TrackEntry (Animation animation, bool loop) {
			this.animation = animation;
			this.loop = loop;
			endTime = animation != null ? animation.duration : 0;
		}
	}

	public class AnimationStateData {
		internal SkeletonData skeletonData;

		public AnimationStateData (SkeletonData skeletonData) {
			this.skeletonData = skeletonData;
		}
	}

	/// <summary>
	/// Every animation name exists; its duration is the owning SkeletonAnimation's
	/// animationLength (1 second without an owner).
	/// </summary>
	public class SkeletonData {
		internal ExposedList<BoneData> bones = new ExposedList<BoneData>();
		internal SkeletonAnimation owner;

		public Animation FindAnimation (string animationName) {
			return new Animation(animationName, owner != null ? owner.animationLength : 1f);
		}
	}

	public class Animation {
		internal string name;
		internal float duration;

		public Animation (string name, float duration) {
			this.name = name;
			this.duration = duration;
		}

		/// <summary>
		/// Keys are step floats apart, their times at 0, step, 2*step... Returns the index of the
		/// first key after key 0 whose time is greater than target; meant for a target between the
		/// first and last keys, it gives step below that range and the last key above it.
		/// </summary>
		internal static int binarySearch (float[] values, float target, int step) {
			int low = 1, high = values.Length / step - 1;
			while (low < high) {
				int mid = (low + high) >> 1;
				if (values[mid * step] <= target)
					low = mid + 1;
				else
					high = mid;
			}
			return low * step;
		}
	}
}
