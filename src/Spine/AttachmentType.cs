/*
 * Enumerates the four Spine attachment kinds, matching AttachmentLoader's four factory methods.
 */
namespace Spine {
	public enum AttachmentType {
		region, boundingbox, mesh, skinnedmesh
	}
}
