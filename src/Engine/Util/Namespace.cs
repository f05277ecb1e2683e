// Declares the namespace Engine.Util, which settings/BundleTemplate.cs imports, until its classes are written.
namespace Engine.Util
{
}
