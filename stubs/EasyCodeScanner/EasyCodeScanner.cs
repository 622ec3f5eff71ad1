// Stand-in for the EasyCodeScanner plug-in (the phone's camera): a scan delivers the code the host
// says the camera sees, else reports the scanner closed.
using System;
using UnityEngine;

public static class EasyCodeScanner
{
	public static event Action<string> OnScannerMessage;
	public static event Action<string> OnScannerEvent;

	/// <summary>Set by the host: the code in front of the camera at the next scan.</summary>
	public static string codeInView;

	public static void Initialize() { Debug.Log("EasyCodeScanner: ready"); }

	public static void launchScanner(bool showUI, string message, int symbols, bool forceLandscape)
	{
		string code = codeInView;
		codeInView = null;
		if (code != null) OnScannerMessage?.Invoke(code);
		else OnScannerEvent?.Invoke("EVENT_CLOSED");
	}
}
