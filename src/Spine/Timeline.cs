/*
 * Contract for an animation track that poses a skeleton between lastTime and time, mixed by alpha.
 */
namespace Spine {
	public interface Timeline {
		void Apply (Skeleton skeleton, float lastTime, float time, ExposedList<Event> events, float alpha);
	}
}
