// Stand-in for the Spine runtime's keyframe timelines (spine-csharp 2.1), a Unity plug-in absent here.
namespace Spine {
	/// <summary>
	/// Holds the easing of each segment between two keys: linear (the default), stepped (holds the
	/// first key's value) or a cubic bezier from (0,0) to (1,1) sampled at 10 segments.
	/// </summary>
	public abstract class CurveTimeline : Timeline {
		protected const float LINEAR = 0, STEPPED = 1, BEZIER = 2;
		protected const int BEZIER_SEGMENTS = 10, BEZIER_SIZE = BEZIER_SEGMENTS * 2 - 1; // type, then 9 x,y

		private float[] curves;

		public CurveTimeline (int frameCount) {
			curves = new float[System.Math.Max(0, frameCount - 1) * BEZIER_SIZE];
		}

		public abstract void Apply (Skeleton skeleton, float lastTime, float time, ExposedList<Event> firedEvents, float alpha);

		public void SetLinear (int frameIndex) {
			curves[frameIndex * BEZIER_SIZE] = LINEAR;
		}

		public void SetStepped (int frameIndex) {
			curves[frameIndex * BEZIER_SIZE] = STEPPED;
		}

		/// <summary>
		/// (cx1,cy1) and (cx2,cy2) are the control points, in fractions of the segment's time and
		/// value. Stores the curve's points at t = 0.1 ... 0.9.
		/// </summary>
		public void SetCurve (int frameIndex, float cx1, float cy1, float cx2, float cy2) {
			int i = frameIndex * BEZIER_SIZE;
			curves[i++] = BEZIER;
			for (int k = 1; k < BEZIER_SEGMENTS; k++, i += 2) {
				float t = k / (float)BEZIER_SEGMENTS, u = 1 - t;
				float a = 3 * u * u * t, b = 3 * u * t * t, c = t * t * t;
				curves[i] = a * cx1 + b * cx2 + c;
				curves[i + 1] = a * cy1 + b * cy2 + c;
			}
		}

		/// <summary>
		/// The eased fraction for the segment starting at key frameIndex: the curve's y where its x
		/// is percent, linear between the stored points.
		/// </summary>
		public float GetCurvePercent (int frameIndex, float percent) {
			int i = frameIndex * BEZIER_SIZE;
			float type = curves[i];
			if (type == LINEAR) return percent;
			if (type == STEPPED) return 0;
			float prevX = 0, prevY = 0;
			for (int p = i + 1, end = i + BEZIER_SIZE; p < end; p += 2) {
				float x = curves[p], y = curves[p + 1];
				if (x >= percent) return prevY + (y - prevY) * (percent - prevX) / (x - prevX);
				prevX = x;
				prevY = y;
			}
			return prevY + (1 - prevY) * (percent - prevX) / (1 - prevX); // The last point is (1,1).
		}
	}

	/// <summary>Moves a bone; each key takes three floats (time, x, y), added to the setup position.</summary>
	public class TranslateTimeline : CurveTimeline {
		// Offsets from the index binarySearch returns: the previous key's time, this key's x and y.
		protected const int PREV_FRAME_TIME = -3, FRAME_X = 1, FRAME_Y = 2;

		internal int boneIndex;
		internal float[] frames; // time, x, y, ...

		public TranslateTimeline (int frameCount)
			: base(frameCount) {
			frames = new float[frameCount * 3];
		}

		public void SetFrame (int frameIndex, float time, float x, float y) {
			frameIndex *= 3;
			frames[frameIndex] = time;
			frames[frameIndex + FRAME_X] = x;
			frames[frameIndex + FRAME_Y] = y;
		}

		override public void Apply (Skeleton skeleton, float lastTime, float time, ExposedList<Event> firedEvents, float alpha) {
			float[] frames = this.frames;
			if (time < frames[0]) return; // Before the first key.

			Bone bone = skeleton.bones.Items[boneIndex];
			float x, y;
			if (time >= frames[frames.Length - 3]) { // After the last key: hold it.
				x = frames[frames.Length - 2];
				y = frames[frames.Length - 1];
			} else {
				int frame = Animation.binarySearch(frames, time, 3);
				float prevX = frames[frame - 2], prevY = frames[frame - 1], frameTime = frames[frame];
				float percent = 1 - (time - frameTime) / (frames[frame + PREV_FRAME_TIME] - frameTime);
				percent = GetCurvePercent(frame / 3 - 1, percent < 0 ? 0 : (percent > 1 ? 1 : percent));
				x = prevX + (frames[frame + FRAME_X] - prevX) * percent;
				y = prevY + (frames[frame + FRAME_Y] - prevY) * percent;
			}
			// alpha blends from the bone's current position toward the keyed one.
			bone.x += (bone.data.x + x - bone.x) * alpha;
			bone.y += (bone.data.y + y - bone.y) * alpha;
		}
	}
}
