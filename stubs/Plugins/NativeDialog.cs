// Stand-in for the native Android dialog plug-in (no OS dialog here): logs the dialog, keeps it for the host.
using UnityEngine;

public class NativeDialog
{
	public static NativeDialog last;

	public readonly string title;
	public readonly string message;
	public readonly string okLabel;
	public readonly string cancelLabel;
	public string url { get; private set; }
	public bool shown { get; private set; }

	public NativeDialog(string title, string message, string okLabel, string cancelLabel)
	{
		this.title = title;
		this.message = message;
		this.okLabel = okLabel;
		this.cancelLabel = cancelLabel;
	}

	public void SetUrlString(string url)
	{
		this.url = url;
	}

	public void init()
	{
		shown = true;
		last = this;
		Debug.Log("NativeDialog >> Show >> " + title + " | " + message + " | [" + okLabel + "] [" + cancelLabel + "] | " + url);
	}
}
