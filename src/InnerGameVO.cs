/// <summary>
/// Plain value record with an id, name, img and url strings, and an integer valid.
/// </summary>
public struct InnerGameVO {
	public int id;
	public string name;
	public string img;
	public string url;
	public int valid;
}
