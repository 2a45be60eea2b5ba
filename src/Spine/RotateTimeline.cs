/*
 * Keyframed bone rotation for Spine animations: frames holds time-angle pairs, and Apply blends
 * the bone toward its setup rotation plus the keyed angle, wrapping each difference into -180..180
 * so it always turns the short way.
 */
namespace Spine {
	public class RotateTimeline : CurveTimeline {
		protected const int PREV_FRAME_TIME = -2, FRAME_VALUE = 1;

		internal int boneIndex;
		internal float[] frames; // time, value, ...

		public RotateTimeline (int frameCount)
			: base(frameCount) {
			// Each keyframe takes two floats, so frame i sits at index 2i (time) and 2i+1 (angle).
			frames = new float[frameCount << 1];
		}

		public int BoneIndex {
			get { return boneIndex; }
			set { boneIndex = value; }
		}

		public float[] Frames {
			get { return frames; }
			set { frames = value; }
		}

		/// <summary>
		/// Sets the time and value of the specified keyframe.
		/// </summary>
		public void SetFrame (int frameIndex, float time, float angle) {
			frameIndex <<= 1;
			frames[frameIndex] = time;
			frames[frameIndex + FRAME_VALUE] = angle;
		}

		override public void Apply (Skeleton skeleton, float lastTime, float time, ExposedList<Event> firedEvents, float alpha) {
			float[] frames = this.frames;
			if (time < frames[0]) return; // Time is before first frame.

			Bone bone = skeleton.bones.Items[boneIndex];

			// Past the last key the target is setup plus last angle; with setup 0, last angle 350
			// and current 0, amount wraps from 350 to -10.
			if (time >= frames[frames.Length - 2]) { // Time is after last frame.
				float amount = bone.data.rotation + frames[frames.Length - 1] - bone.rotation;
				while (amount > 180)
					amount -= 360;
				while (amount < -180)
					amount += 360;
				bone.rotation += amount * alpha;
				return;
			}

			// Interpolate between the previous frame and the current frame.
			int frame = Animation.binarySearch(frames, time, 2);
			float prevRotation = frames[frame - 1];
			float frameTime = frames[frame];
			// frames[frame] is the later key's time and frame-2 holds the earlier one's; with keys
			// at 1 and 2 and time 1.25, percent is 0.25 before the curve.
			float percent = 1 - (time - frameTime) / (frames[frame + PREV_FRAME_TIME] - frameTime);
			percent = GetCurvePercent((frame >> 1) - 1, percent < 0 ? 0 : (percent > 1 ? 1 : percent));

			float amount2 = frames[frame + FRAME_VALUE] - prevRotation;
			// Wrapping the key difference makes 350 to 10 a turn of +20 degrees instead of -340.
			while (amount2 > 180)
				amount2 -= 360;
			while (amount2 < -180)
				amount2 += 360;
			amount2 = bone.data.rotation + (prevRotation + amount2 * percent) - bone.rotation;
			while (amount2 > 180)
				amount2 -= 360;
			while (amount2 < -180)
				amount2 += 360;
			bone.rotation += amount2 * alpha;
		}
	}
}
