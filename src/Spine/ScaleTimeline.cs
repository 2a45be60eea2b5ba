/*
 * Keyframed bone scale using the translate timeline's three-float layout of time, x and y; keyed
 * values multiply the setup scale, and alpha blends the current scale toward that product.
 */
namespace Spine {
	public class ScaleTimeline : TranslateTimeline {
		public ScaleTimeline (int frameCount)
			: base(frameCount) {
		}

		override public void Apply (Skeleton skeleton, float lastTime, float time, ExposedList<Event> firedEvents, float alpha) {
			float[] frames = this.frames;
			if (time < frames[0]) return; // Time is before first frame.

			Bone bone = skeleton.bones.Items[boneIndex];
			if (time >= frames[frames.Length - 3]) { // Time is after last frame.
				// With setup scaleX 2, last key 1.5, current 2 and alpha 0.5, the target is 3 and
				// scaleX becomes 2.5.
				bone.scaleX += (bone.data.scaleX * frames[frames.Length - 2] - bone.scaleX) * alpha;
				bone.scaleY += (bone.data.scaleY * frames[frames.Length - 1] - bone.scaleY) * alpha;
				return;
			}

			// Interpolate between the previous frame and the current frame.
			int frame = Animation.binarySearch(frames, time, 3);
			float prevX = frames[frame - 2], prevY = frames[frame - 1];
			float frameTime = frames[frame];
			float percent = 1 - (time - frameTime) / (frames[frame + PREV_FRAME_TIME] - frameTime);
			// frame / 3 - 1 converts the later key's array index into the earlier key's keyframe
			// index, which picks the curve.
			percent = GetCurvePercent(frame / 3 - 1, percent < 0 ? 0 : (percent > 1 ? 1 : percent));

			bone.scaleX += (bone.data.scaleX * (prevX + (frames[frame + FRAME_X] - prevX) * percent) - bone.scaleX) * alpha;
			bone.scaleY += (bone.data.scaleY * (prevY + (frames[frame + FRAME_Y] - prevY) * percent) - bone.scaleY) * alpha;
		}
	}
}
