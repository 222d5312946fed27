namespace Melbevia.Platform.Configuration
{
	/// <summary>
	/// Distribution information handed to the data exchange capture of an update: the operator who made the
	/// change, and whether the capture closes the context when it is done.
	/// </summary>
	public class ConfiguratorContext
	{
		private bool m_CloseContext;
		private long m_OperatorId;

		public ConfiguratorContext()
		{
		}

		public bool CloseContext
		{
			get { return m_CloseContext; }
			set { m_CloseContext = value; }
		}

		public long OperatorId
		{
			get { return m_OperatorId; }
			set { m_OperatorId = value; }
		}
	}
}
