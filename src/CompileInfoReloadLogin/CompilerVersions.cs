namespace VeldaTra.CompileInfoReloadLogin
{
	public static class CompilerVersions
	{
		#region Properties (1) 

		public static bool GE_V35_10_0
		{
			get
			{
				return APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 10, 0);
			}
		}

		#endregion Properties 
	}
}
