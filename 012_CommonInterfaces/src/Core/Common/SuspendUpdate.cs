using System;
using Common.Interfaces.Core.Common;



namespace Common.Interfaces.Core.Common
{
/// <summary>
/// Scoped suspension of updates on an ISuspendUpdate object; it resumes once, from Dispose or the
/// finalizer, whichever runs first.
/// </summary>
public class SuspendUpdate : IDisposable
{
	ISuspendUpdate m_object;
	/// <summary>
	/// True only while this instance owns a pending suspension, so ResumeUpdate calls
	/// ResumeUpdate(true) at most once.
	/// </summary>
	bool m_suspended;


	public SuspendUpdate(ISuspendUpdate obj)
	{
		this.m_object = obj;
		m_suspended = true;

		m_object?.SuspendUpdate();
	}

	/// <summary>
	/// With suspend false nothing is suspended and the later ResumeUpdate does nothing, so callers
	/// can make suspension conditional inside one using block.
	/// </summary>
	public SuspendUpdate(ISuspendUpdate obj, bool suspend)
	{
		this.m_object = obj;

		if (suspend)
		{
			m_suspended = true;
			m_object?.SuspendUpdate();
		}
	}

	/// <summary>
	/// The finalizer resumes too, so a suspension that is never disposed is still released, though
	/// only when the garbage collector gets to it.
	/// </summary>
	~SuspendUpdate()
	{
		ResumeUpdate();
	}


	public void Dispose()
	{
		ResumeUpdate();
	}


	/// <summary>
	/// Reports the wrapped object's state, not this scope's own flag; it is false after
	/// ResumeUpdate, because the reference has been dropped.
	/// </summary>
	public bool IsUpdateSuspended
	{
		get
		{
			lock (this)
				return m_object?.IsUpdateSuspended ?? false;
		}
	}



	/// <summary>
	/// Idempotent: the flag and the null check make second and later calls do nothing.
	/// </summary>
	public virtual void ResumeUpdate()
	{
		lock (this)
		{
			if (m_object != null && m_suspended)
			{
				m_suspended = false;
				m_object.ResumeUpdate(true);

				// object may not be released yet due to delayed updating
				// if calling stack still uses it (e.g. bar chart)
				// therefore deny further calling
				m_object = null;
			}
		}
	}
}
}
