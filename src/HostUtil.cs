using Carbon.Core;
using Carbon.Core.Concurrency;
using Carbon.Core.Memoization;
using Carbon.Core.Referencing;
using System;
using System.Collections.Generic;

namespace Carbon.Core.Pipeline
{
	/// <summary>
	/// Path helpers that canonicalize and compare paths using the host directory separator and the
	/// case sensitivity of the file system holding the path.
	/// </summary>
	public static class HostUtil
	{
		private static readonly string sDirectorySeparatorStr = Host.DIRECTORY_SEPARATOR.ToString();

		public static readonly PathStyle HostPathStyle = new PathStyle(Host.DIRECTORY_SEPARATOR);

		/// <summary>
		/// Joins the canonical tokens with the host separator; a leading UNC prefix token stays as
		/// the first element of the join.
		/// </summary>
		public static string CanonicalizePath(string path, CaseNormalization caseNormalization = CaseNormalization.Preserve)
		{
			string[] tokens = CanonicalizeAndSplitPath(path, caseNormalization);
			return string.Join(PathStyle.HostStyle.ToString(), tokens);
		}

		/// <summary>
		/// Splits a path into canonical tokens: "." entries are dropped and "name/.." pairs
		/// collapse, so "a/./b/../c" becomes ["a", "c"].
		/// </summary>
		private static string[] CanonicalizeAndSplitPath(string path, CaseNormalization caseNormalization = CaseNormalization.Preserve)
		{
			path = PathStyleUtility.NormalizeExtendedPrefixes(path);

			// Flip the slashes to be in the host style
			path = path.Replace('/', Host.DIRECTORY_SEPARATOR);

            // Determine if we are an absolute or UNC path
            bool isAbsolutePath = false;
            bool isUNCPath = false;

            // At this point, we have an extended prefix so we must have an absolute path
            int currIdx = 0;
            // Either extended prefix marks the path as absolute and advances the read index past it.
            if (path.StartsWith(PathStyleUtility.UNC_EXTENDED_PREFIX))
            {
                isUNCPath = true;
                isAbsolutePath = true;
                currIdx += PathStyleUtility.UNC_EXTENDED_PREFIX.Length;
            }
            else if (path.StartsWith(PathStyleUtility.EXTENDED_PREFIX))
            {
                isAbsolutePath = true;
                currIdx += PathStyleUtility.EXTENDED_PREFIX.Length;
            }

            const string kRootUNPrefixDrive = "UN";
			string uncPrefix = string.Empty;
			// UNC paths starting with "UN" have their first segment split off and re-inserted after
			// case normalization, so it is never lowered or uppered.
			if (isUNCPath && path.StartsWith(kRootUNPrefixDrive))
			{
				// If we were root unc, then our username is just the drive
				int nextSlash = path.IndexOf(Host.DIRECTORY_SEPARATOR);
				if (nextSlash != -1)
				{
					// we have something like UN<drive>
					uncPrefix = path.Substring(0, nextSlash);
					// Trim off the uncPrefix, we will add it back in later as it can be case insensitive
					path = path.Substring(uncPrefix.Length + 1);
				}
			}

            // Cache the absolute and UNC paths. Since we removed the prefixes above we now need to re-add them.
            // We normalize them in Win32 style where even UNC paths  are separated by slashes.
            string rootPath = string.Empty;
            if (isUNCPath)
            {
                rootPath = PathStyleUtility.WIN32_UNC_PREFIX;
            }
            else if (isAbsolutePath)
            {
                rootPath = PathStyleUtility.WIN32_ABSOLUTE_PREFIX;
            }

            // The root becomes the Win32 prefix followed by any split-off "UN" segment.
            rootPath += uncPrefix;

            // The root segment starts at these indices in path and in rootPath.
            int rootIdx = currIdx;
            int driveIdx = rootPath.Length;

            // Note: this returns an empty string if not absolute
            if (isAbsolutePath)
            {
                // If this is an absolute path, we need to pull off the first directory as this will generally not have
                // a slash, so we avoid a leading empty string in the split
                int modifiedDirectorySepIdx = path.IndexOf(Host.DIRECTORY_SEPARATOR, currIdx);
                // With no separator after the first segment, the root keeps only its prefix and
                // the read index is not advanced.
                if (modifiedDirectorySepIdx != -1)
                {
                    rootPath = rootPath + path.Substring(currIdx, (modifiedDirectorySepIdx - currIdx));
                    currIdx = modifiedDirectorySepIdx + 1;
                }
            }

            // Sensitivity is looked up from the root, so relative paths are checked against an
            // empty root.
            bool isCaseSensitive = (PathStyleUtility.GetFileSystemSensitivity(rootPath) == CaseSensitivity.Sensitive);

			if (isAbsolutePath && isCaseSensitive)
			{
				// UNCs will have an extented prefixes resolved to be absolute as well. All of these will have the drive be
				// upper case.
				int nextSlash = path.IndexOf(sDirectorySeparatorStr, rootIdx);
				if (nextSlash != -1)
				{
					char upper = char.ToUpper(rootPath[driveIdx]);
					rootPath = rootPath.Substring(0, driveIdx) + upper + rootPath.Substring(driveIdx + 1);
				}
			}
			
			// The split starts at the root segment, past any prefix. RemoveEmptyEntries drops the
			// empty tokens from doubled or trailing separators, so "a//b/" splits to ["a", "b"].
			var tokens = new List<string>(path.Substring(rootIdx).Split(new string[] { sDirectorySeparatorStr }, StringSplitOptions.RemoveEmptyEntries));
			for (int i = 0; i < tokens.Count; ++i)
			{
				if (tokens[i] == ".")
				{
					tokens.RemoveAt(i);
					--i;
				}
				else if (tokens[i] == ".." && i > 0 && tokens[i-1] != "..")
				{
					if (!(tokens[i-1].StartsWith("..") || tokens[i-1].EndsWith("..")))
					{
						tokens.RemoveAt(i-1);
						tokens.RemoveAt(i-1);
						// Steps back two places because both the name and the ".." were removed;
						// the loop's ++i then resumes at the token that followed them.
						i-=2;
					}
				}
			}

			// Empty roots will happen if we don't have a match above for absolute or UNC, but that is perfectly fine
			// as there's nothing to normalize.
			if (!string.IsNullOrEmpty(rootPath))
			{
				// The first token is replaced by the drive root name reported by FileInfo; this
				// assumes at least one token exists.
				System.IO.FileInfo info = new System.IO.FileInfo(rootPath);
				// Update the list of tokens to use the current known name of this drive
				tokens[0] = info.Directory.Root.Name;
			}
			
			// The branch work hrere is  solely for windows machines, but if absolute and case insensitive,
			// the first token should be the drive. Normalize that to upper if appropriate.
			if (isAbsolutePath && !isCaseSensitive)
			{
				tokens[0] = tokens[0].ToUpperInvariant();
			}

			// Preserve leaves every token unchanged; Lower and Upper use the invariant culture so
			// results do not depend on the machine locale.
			switch (caseNormalization)
			{
				case CaseNormalization.Preserve:
				{
				}
				break;

				case CaseNormalization.Lower:
				{
					for (int i = 0; i < tokens.Count; ++i)
					{
						tokens[i] = tokens[i].ToLowerInvariant();
					}
				}
				break;

				case CaseNormalization.Upper:
				{
					for (int i = 0; i < tokens.Count; ++i)
					{
						tokens[i] = tokens[i].ToUpperInvariant();
					}
				}
				break;
			}

			// Add the UNC Prefix back in if necessary
			if (isUNCPath)
			{
				tokens.Insert(0, uncPrefix);

			}
			return tokens.ToArray();
		}

		/// <summary>
		/// A prefix test after canonicalizing both paths that ends at a separator, so "C:\ab" is
		/// not beneath "C:\a".
		/// </summary>
		public static bool IsPathBeneathRoot(string path, string rootPath)
		{
			rootPath = CanonicalizePath(rootPath, CaseNormalization.Preserve);
			path = CanonicalizePath(path, CaseNormalization.Preserve);
			bool isCaseSensitive = (PathStyleUtility.GetFileSystemSensitivity(path) == CaseSensitivity.Sensitive);
			StringComparison comparison = isCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;

			return path.StartsWith(rootPath, comparison) && (path.Length == rootPath.Length
				|| rootPath.EndsWith(sDirectorySeparatorStr) || path[rootPath.Length] == Host.DIRECTORY_SEPARATOR);
		}

		/// <summary>
		/// Returns the remainder after the root, which may keep a leading separator, or null when
		/// the path is not under the root.
		/// </summary>
		public static string GetPathBeneathRoot(string path, string rootPath)
		{
			// Remove double slashes from the middle of the path, but don't worry about the start of the string
			string kDoubleDirectorySep = sDirectorySeparatorStr + sDirectorySeparatorStr;

			// Starting the search at index 1 skips a leading "\\" UNC prefix. Canonicalization
			// only runs when a doubled separator appears later in either path.
			bool containsCanonicalizationIssues = (path.IndexOf(kDoubleDirectorySep, startIndex: 1) > 0)
				|| (rootPath.IndexOf(kDoubleDirectorySep, startIndex: 1) > 0);

			if (containsCanonicalizationIssues)
			{
				path = CanonicalizePath(path);
				rootPath = CanonicalizePath(rootPath);
			}
			
			bool isCaseSensitive = (PathStyleUtility.GetFileSystemSensitivity(path) == CaseSensitivity.Sensitive);
			StringComparison comparison = isCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;

			if (path.StartsWith(rootPath, comparison) && (path.Length == rootPath.Length
				|| rootPath.EndsWith(sDirectorySeparatorStr) || path[rootPath.Length] == Host.DIRECTORY_SEPARATOR))
			{
				return path.Substring(rootPath.Length);
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Comparison runs from the end because paths usually differ in their last segments.
		/// Without a doubled separator the paths are compared as given, not canonicalized.
		/// </summary>
		public static bool ArePathsEquivalent(string pathA, string pathB)
		{
			// Remove double slashes from the middle of the path, but don't worry about the start of the string
			string kDoubleDirectorySep = sDirectorySeparatorStr + sDirectorySeparatorStr;

			bool containsCanonicalizationIssues = (pathA.IndexOf(kDoubleDirectorySep, startIndex: 1) > 0)
				|| (pathB.IndexOf(kDoubleDirectorySep, startIndex: 1) > 0);

			if (containsCanonicalizationIssues)
			{
				pathA = CanonicalizePath(pathA);
				pathB = CanonicalizePath(pathB);
			}

			// Case rules come only from pathA's file system.
			if (PathStyleUtility.GetFileSystemSensitivity(pathA) == CaseSensitivity.Sensitive)
			{
				if (pathA.Length != pathB.Length)
				{
					return false;
				}
				else
				{
					for (int i = pathA.Length - 1; i >= 0; --i)
					{
						if (pathA[i] != pathB[i])
						{
							return false;
						}
					}

					return true;
				}
			}
			else
			{
				if (pathA.Length != pathB.Length)
				{
					return false;
				}

				for (int i = pathA.Length - 1; i >= 0; --i)
				{
					char charA = char.ToLowerInvariant(pathA[i]);

					char charB = char.ToLowerInvariant(pathB[i]);

					if (charA != charB)
					{
						return false;
					}
				}

				return true;
			}
		}

		/// <summary>
		/// The case rule here comes from the host-wide flag, not from a per-path lookup.
		/// </summary>
		public static bool AreFileNamesEquivalent(string fileNameA, string fileNameB)
		{
			if (Host.FS_CASE_SENSENSITIVE == 1)
			{
				if (fileNameA.Length != fileNameB.Length)
				{
					return false;
				}
				else
				{
					for (int i = fileNameA.Length - 1; i >= 0; --i)
					{
						if (fileNameA[i] != fileNameB[i])
						{
							return false;
						}
					}

					return true;
				}
			}
			else
			{
				if (fileNameA.Length != fileNameB.Length)
				{
					return false;
				}

				for (int i = fileNameA.Length - 1; i >= 0; --i)
				{
					char charA = char.ToLowerInvariant(fileNameA[i]);

					char charB = char.ToLowerInvariant(fileNameB[i]);

					if (charA != charB)
					{
						return false;
					}
				}

				return true;
			}
		}

		internal static bool IsExtension(string candidateExtension)
		{
			// A lone "." is not an extension; at least one character must follow the dot.
			return candidateExtension.Length > 1 && candidateExtension[0] == '.';
		}
	}
}
