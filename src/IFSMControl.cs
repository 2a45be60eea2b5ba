/// <summary>
/// Three operations an implementer provides: InitFSM to set up, then UpdateFSM and
/// UpdatePerceptions.
/// </summary>
interface IFSMControl {
	void InitFSM();
	void UpdateFSM();
	void UpdatePerceptions();
}
