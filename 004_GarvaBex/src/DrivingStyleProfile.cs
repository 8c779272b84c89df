namespace GarvaBex
{
    /// <summary>
    /// Профиль стиля вождения: пороги ускорения, торможения, бокового ускорения и их длительности
    /// </summary>
    public class DrivingStyleProfile
    {
        public int Id;
        public string Name;
        public double AccelerationValue;
        public double AccelerationTime;
        public double BrakingValue;
        public double BrakingTime;
        public double SideAccelerationValue;
        public double SideAccelerationTime;
    }
}
