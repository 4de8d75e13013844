namespace Dalrovo.MediaFramework.Graphics
{
   /// <summary>
   /// Clockwise quarter turns, as Image.Rotate applies them.
   /// </summary>
   public enum Rotation
   {
      Rotation90,
      Rotation180,
      Rotation270
   }
}
