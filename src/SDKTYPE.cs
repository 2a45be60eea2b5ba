/// <summary>
/// Carrier ids reported by the Android side as ISPBridge.ispType (see GameManager.OnISPTypeSet).
/// </summary>
public class SDKTYPE {
	public const int CT = 3;
	public const int DX = 4;
	public const int CM3 = 7;
	public const int CM4 = 8;
	public const int PELNEBEX_ZALLAVEL = 9;
	public const int PELNEBEX_TELLARIA = 10;
}
