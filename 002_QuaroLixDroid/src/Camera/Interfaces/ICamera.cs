/*
 * Contract for receiving a captured picture's bytes to save.
 */
namespace QuaroLix.Droid.Camera.Interfaces
{
	public interface ICamera
	{
        void SavePicture(byte[] array);
    }
}
