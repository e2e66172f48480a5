/*
 * Combinable bit flags for download-game request progress; Zero means no flag is set.
 */
using System;

[Flags]
public enum GameClientConnectionFlags
{
	Zero = 0,
	DownloadGameRequestReceived = 0x10,
	DownloadGameRequestAcknowledged = 0x20,
	DownloadGameRequestResponded = 0x40,
	DownloadGameRequestComplete = 0x80
}
