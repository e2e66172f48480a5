using Cyrotor;
using Cyrotor.Xml.Serialization;

public enum TutorialCondition
{
	NextButtonClick,
	OpenDoor,
	HeroMoveToRoom,
	RoomPower,
	BuildModule,
	OpenHeroPanel
}
