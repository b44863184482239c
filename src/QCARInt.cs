using UnityEngine;

// Engine-neutral view of the tracker, its data sets and trackables (implemented by ImageTrackerEx,
// DataSetEx and TrackableEx).
namespace QCARInt
{
	public enum TrackableType
	{
		kInvalid,
		kImageTarget,
		kMultiTarget
	}

	public interface ITrackable
	{
		TrackableType GetTrackableType();
		GameObject GetGameObject();
		Transform GetTransform();
		string GetTrackableName();
		Vector2 GetSize();
	}

	public interface IDataSet
	{
		bool TryGetTrackableByID(int id, out ITrackable result);
		int GetNumTrackables();
		ITrackable GetTrackable(int index);
		bool Load(string absPath);
	}

	public abstract class dImageTracker
	{
		// Set by the subclass; null until ImageTrackerEx.Init() has run.
		public static dImageTracker m_Instance = null;

		public static dImageTracker GetImageTracker()
		{
			return m_Instance;
		}

		public abstract int GetActiveTrackableID();
		public abstract IDataSet CreateDataSet();
		public abstract void DestroyDataSet(IDataSet dataSet);
		public abstract IDataSet GetActiveDataSet();
		public abstract bool ActivateDataSet(IDataSet dataSet);
		public abstract bool DeactivateDataSet(IDataSet dataSet);
	}
}
