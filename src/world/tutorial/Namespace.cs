// Declares the namespace world.tutorial, which tutorial/WaitForClickOnSector.cs and
// tutorial/WaitForMetaOpeningPan.cs import, until world/tutorial/TutorialManager.cs comes into the build.
namespace world.tutorial
{
}
