/*
 * Serializable model of the files-info JSON. Each entry gives a bundle file's name, case index,
 * size and md5, and the cases list holds the strings that those indexes point to. Two lookup
 * tables are built lazily on first use and never rebuilt: entries grouped by case string, filtered
 * by the language and resolution rules, and entries by name, compared without regard to case.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace ObleNia.ResourceSystem
{
	[Serializable]
	public class ResourceFilesInfo
	{
		#region Object and JSON serialization

		[SerializeField]
		protected List<ResourceFileInfo> fileInfoList = new List<ResourceFileInfo>();

		[SerializeField]
		protected List<string> cases = new List<string>();

		[NonSerialized]
		private Dictionary<string, List<ResourceFileInfo>> _fileInfoListByCase;
		
		public Dictionary<string, List<ResourceFileInfo>> FileInfoListByCase
		{
			get 
			{
				if (_fileInfoListByCase != null)
				{
					return _fileInfoListByCase;
				}
				
				_fileInfoListByCase = new Dictionary<string, List<ResourceFileInfo>>();
				foreach (var fileInfo in fileInfoList)
				{
					if (!AssetBundlesManager.ResourceFilesUtils.IsResourceFilePassRequirements(fileInfo.name))
					{
						continue;
					}
                    
					// A negative caseNum groups the entry under the empty string. An index past
					// the end of cases throws.
					var caseStr = fileInfo.caseNum >= 0 ? cases[fileInfo.caseNum] : string.Empty;
					if (!_fileInfoListByCase.ContainsKey(caseStr))
					{
						_fileInfoListByCase[caseStr] = new List<ResourceFileInfo>();
					}
					_fileInfoListByCase[caseStr].Add(fileInfo);
				}
				
				return _fileInfoListByCase;
			}
		}

		public ResourceFileInfo GetFileInfo(string name)
		{
			if (_fileInfoByName == null)
			{
				_fileInfoByName = new Dictionary<string, ResourceFileInfo>(StringComparer.OrdinalIgnoreCase);
				for (var i = 0; i < fileInfoList.Count; i++)
				{
					// When names repeat, the first entry is kept and each later one is logged and
					// ignored.
					if (_fileInfoByName.ContainsKey(fileInfoList[i].name))
					{
						Debug.LogErrorFormat("_fileInfoByName.ContainsKey '{0}'", fileInfoList[i].name);
						continue;
					}
					_fileInfoByName.Add(fileInfoList[i].name, fileInfoList[i]);
				}
			}

			ResourceFileInfo result;
			_fileInfoByName.TryGetValue(name, out result);
			return result;
		}

		[NonSerialized]
		private Dictionary<string, ResourceFileInfo> _fileInfoByName;

		[Serializable]
		public class ResourceFileInfo
		{
			[SerializeField]
			public string name;

			[SerializeField]
			public int caseNum;

			[SerializeField]
			public int size;
			
			[SerializeField]
			public string md5;
		}
		#endregion
	}
}
