using UnityEngine;

/// <summary>Displays a Dropdown of Skin names. This PropertyAttribute can only be applied to strings.</summary>
public class SpineSkin : PropertyAttribute {
	/// <summary>
	/// An empty string means no filter and no specific data field.
	/// </summary>
	public string startsWith = string.Empty, dataField = string.Empty;

	/// <param name="startsWith">If non-empty show only the skins that start with this string.</param>
	/// <param name="dataField">
	/// Specify the SkeletonData field. For use if you have multiple SkeletonData references in a single component.
	/// </param>
	public SpineSkin (string startsWith = "", string dataField = "") {
		this.startsWith = startsWith;
		this.dataField = dataField;
	}
}

/// <summary>Displays a Dropdown of Animation names. This PropertyAttribute can only be applied to strings.</summary>
public class SpineAnimation : PropertyAttribute {
	public string startsWith = string.Empty, dataField = string.Empty;

	/// <param name="startsWith">If non-empty show only the animations that start with this string.</param>
	/// <param name="dataField">Specify the SkeletonData field. For use if you have multiple SkeletonData references on a single component.</param>
	public SpineAnimation (string startsWith = "", string dataField = "") {
		this.startsWith = startsWith;
		this.dataField = dataField;
	}
}

/// <summary>Displays a Dropdown of AtlasRegion names. This PropertyAttribute can only be applied to strings.</summary>
public class SpineAtlasRegion : PropertyAttribute {
	/// <summary>
	/// Takes no options. Only the editor drawer reads it.
	/// </summary>
	public SpineAtlasRegion () {}
}
