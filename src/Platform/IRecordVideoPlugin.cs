/*
 * Declares a video recording plugin contract: availability and state queries, plus start and stop,
 * where start's microphone flag defaults to true.
 */
namespace Platform
{
	internal interface IRecordVideoPlugin
	{
		bool isAvailable();

		bool isRecording();

		bool canToggleMicrophone();

		bool shouldLaunchImmediately();

		void startRecording(bool microphone = true);

		void stopRecording();
	}
}
