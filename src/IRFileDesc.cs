using System.IO;

public enum SparkType
{
	kNothing,
	kVideo,
	kLink,
	kImage,
	kSound,
	kGallery,
	kAR
}

/// <summary>
/// One downloadable content file of a package. Two descriptors are equal when tid and file_id match.
/// </summary>
public class IRFileDesc
{
	public string tid;
	public string file_id;
	public ulong m_FileSize;
	public ulong m_FileUTime;	// epoch seconds

	// <packages folder>/pkg_<tid>/<file_id>, as ARExperienceMgr builds it.
	public string GetCachePath()
	{
		return Path.Combine(Path.Combine(TargetMgr.GetPackagesFolder(), "pkg_" + tid), file_id);
	}

	public override bool Equals(object obj)
	{
		IRFileDesc other = obj as IRFileDesc;
		return null != other && tid == other.tid && file_id == other.file_id;
	}

	public override int GetHashCode()
	{
		return (tid + "/" + file_id).GetHashCode();
	}
}
