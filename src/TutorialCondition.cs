/*
 * Six tutorial conditions; NextButtonClick is 0 and so the default value.
 */
using Cyrotor;

public enum TutorialCondition
{
	NextButtonClick,
	OpenDoor,
	HeroMoveToRoom,
	RoomPower,
	BuildModule,
	OpenHeroPanel
}
