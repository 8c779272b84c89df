namespace GarvaBex
{
	public class SpecificParam
	{
		public int Id;//id переменной из VarId
		public VelteVik.VarId VarId=VelteVik.VarId.ID_UNDEFINED;//Переменная по типу VarId
		public int VarOffset;//Смещение начала переменной

		public SpecificParam(VelteVik.VarId id, int offset=0)
		{
			VarId=id;
			// Id holds the integer value of VarId; change both together.
			Id = (int)id;
			VarOffset = offset;
		}
	}
}
