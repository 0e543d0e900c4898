/*
 * Shows every formatted log line as a popup alert titled "LOG" with an "OK" button.
 */
using UnityEngine;


public class LogBackendPopup : LogBackendFormated
{
    public LogBackendPopup()
    {
    }

    protected override void writeFormatedLine (string line)
    {
        PopupManager.showAlertWithTitleMessageAndButton("LOG", line, "OK", null);
    }
	
}
