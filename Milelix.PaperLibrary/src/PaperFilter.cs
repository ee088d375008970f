/*
 * Builds a filtered copy of a Papers tree from path rules. Rule strings come either from the
 * caller or from numbered keys in an INI section, and are parsed into FilterItem objects. Each
 * group path from the root down is scored against all items as FilterResult flags. The private
 * recursive Filter then copies the items of included groups and descends only into subgroups
 * flagged for it. Empty copies are dropped, and InitContent rebuilds the parent links of the
 * finished tree.
 */
using System;
using System.Collections.Generic;
using Beldator.Utilities;

namespace Milelix.PaperLibrary {
	/// <summary>纸张过滤</summary>
	public static class PaperFilter {
		/// <summary>过滤</summary>
		/// <param name="papers">纸张</param>
		/// <param name="iniFile">配置文件</param>
		/// <returns>过滤后的纸张</returns>
		public static Papers Filter(Papers papers, string iniFile) {
			List<string> filter = new List<string>();
			if (!string.IsNullOrEmpty(iniFile)) {
				IniFile ini = new IniFile(iniFile);
				// Keys Filter-1, Filter-2 and so on are read in order. Blank values up to
				// Filter-10 are skipped, so gaps are allowed there, and the first blank key after
				// that ends the loop.
				for (int i = 1; ; i++) {
					string value = ini.GetValueS("PaperFilter", "Filter-" + i.ToString());
					value = value.Trim();
					if (string.IsNullOrEmpty(value)) {
						if (i <= 10) continue;
						break;
					}
					filter.Add(value);
				}
			}
			return Filter(papers, filter);
		}

		/// <summary>过滤</summary>
		/// <param name="papers">纸张</param>
		/// <param name="filter">过滤字符串</param>
		/// <returns>过滤后的纸张</returns>
		public static Papers Filter(Papers papers, List<string> filter) {
			if (null == filter || filter.Count <= 0) return papers;

			List<FilterItem> items = new List<FilterItem>();
			foreach (string f in filter) {
				string s = f.Trim();
				if (string.IsNullOrEmpty(s)) continue;

				FilterItem item = new FilterItem();
				// A leading + √ or ＋ marks an inclusion and - × or － an exclusion; a rule with no
				// sign includes.
				switch (s[0]) {
				case '+':
				case '√':
				case '＋':
					s = s.Substring(1);
					item.include = true;
					break;
				case '-':
				case '×':
				case '－':
					s = s.Substring(1);
					item.include = false;
					break;
				default:
					item.include = true;
					break;
				}
				if (string.IsNullOrEmpty(s)) continue;

				// A trailing * makes the rule cover the path and everything below it. An excluding
				// * with no path left, such as "-*", excludes the whole tree, so an empty Papers
				// is returned at once.
				if ('*' == s[s.Length - 1]) {
					s = s.Substring(0, s.Length - 1);
					item.subGroup = true;
					if (!item.include && string.IsNullOrWhiteSpace(s)) return new Papers();
				}
				else {
					item.subGroup = false;
				}

				// Rules are brought into the form Group.Path produces: backslash separators, no
				// leading separator and one trailing backslash. For example "-Office/Letters*"
				// becomes an exclusion of "Office\Letters\" and all its subgroups.
				s = s.Replace('/', '\\');
				s = s.TrimStart('\\', ' ', '\u3000', '\t');
				s = s.Trim();
				if (!string.IsNullOrEmpty(s) && '\\' != s[s.Length - 1]) s += '\\';
				item.filter = s;
				items.Add(item);
			}
			return Filter(papers, items);
		}

		/// <summary>过滤</summary>
		/// <param name="papers">纸张</param>
		/// <param name="filter">过滤项目</param>
		/// <returns>过滤后的纸张</returns>
		public static Papers Filter(Papers papers, List<FilterItem> filter) {
			if (null == papers) return null;
			if (null == filter || filter.Count <= 0) return papers;
			// A lone * rule with an empty path matches everything, so the source instance itself
			// or an empty Papers is returned without copying.
			if (1 == filter.Count && filter[0].subGroup && string.IsNullOrEmpty(filter[0].filter)) {
				if (filter[0].include) return papers;
				return new Papers();
			}

			Papers result = new Papers();
			result.Name = papers.Name;
			result.Version = papers.Version.Clone();
			if (papers.HasUnusedItem) result.UnusedItems = new List<Item>(papers.UnusedItems);
			Filter(result, papers, string.Empty, filter);
			result.InitContent(null);
			return result;
		}

		// 路径过滤结果
		private static FilterResult Filter(string path, List<FilterItem> filter) {
			FilterResult result = FilterResult.None;
			foreach (FilterItem item in filter) {
				if (item.include) {
					if (0 == (result & FilterResult.Include)) {
						if (item.subGroup) {
							if (path.StartsWith(item.filter, StringComparison.OrdinalIgnoreCase)) {
								result |= FilterResult.Include | FilterResult.SubInclude;
							}
						}
						else if (path.Equals(item.filter, StringComparison.OrdinalIgnoreCase)) {
							result |= FilterResult.Include;
						}
					}
					// SubInclude is also set when an include rule points strictly below this path,
					// so recursion walks down toward it; at the root path "" every non-empty
					// include rule qualifies. For example, rule "A\B\" at path "A\" gives
					// SubInclude only, so A's own items are not copied.
					if (0 == (result & FilterResult.SubInclude) &&
						!path.Equals(item.filter, StringComparison.OrdinalIgnoreCase) &&
						item.filter.StartsWith(path, StringComparison.OrdinalIgnoreCase)
					) {
						result |= FilterResult.SubInclude;
					}
				}
				else {
					if (item.subGroup) {
						// A matching excluding * rule overrides every other rule, even inclusions
						// seen earlier.
						if (path.StartsWith(item.filter, StringComparison.OrdinalIgnoreCase)) return FilterResult.SubExclude;
						continue;
					}
					if (0 == (result & FilterResult.Exclude) && path.Equals(item.filter, StringComparison.OrdinalIgnoreCase)) {
						result |= FilterResult.Exclude;
					}
				}
			}
			// An exact exclusion drops only this group's items; SubInclude stays, so its subgroups
			// can still be reached.
			if (0 != (result & FilterResult.Exclude)) result &= ~FilterResult.Include;
			return result;
		}

		// 过滤组
		private static void Filter(Group clone, Group group, string path, List<FilterItem> filter) {
			FilterResult result = Filter(path, filter);
			if (FilterResult.SubExclude == result) return;

			if (0 != (result & FilterResult.Include) && group.HasItem) {
				foreach (Item item in group.Items) {
					clone.AddItem(new Item(item.Name, item.Version));
				}
			}
			if (0 != (result & FilterResult.SubInclude) && group.HasGroup) {
				foreach (Group sub in group.Groups) {
					Group subClone = new Group(sub.Name);
					Filter(subClone, sub, path + sub.Name + '\\', filter);
					// Subgroups whose copies end up with no items or groups are not attached.
					if (subClone.HasContent) clone.AddGroup(subClone);
				}
			}
		}

		/// <summary>过滤项目</summary>
		public class FilterItem {
			/// <summary>包含子组</summary>
			public bool subGroup;
			/// <summary>过滤路径</summary>
			public string filter = string.Empty;
			/// <summary>是否包含</summary>
			public bool include = true;
		}

		// 过滤结果
		private enum FilterResult {
			None = 0,
			Include = 1,
			SubInclude = 2,
			Exclude = 16,
			SubExclude = 32,
		}
	}
}
