/*
 * Looks up the first object of the class whose fields equal every term, creating one with those
 * fields set when none exists. It then adds one to the count of each of the item's values inside a
 * dictionary field named after the item, and saves it. Everything after the lookup runs in a
 * continuation, so Query returns before anything is read or saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Parse;

/// <summary>
/// Adds counts to the Parse object of a class whose terms match (one object per world, difficulty and user).
/// </summary>
public class ParseAnalyticsQuery
{
	public class QueryTerm
	{
		public string name;

		public string value;

		public QueryTerm(string name, string value)
		{
			this.name = name;
			this.value = value;
		}
	}

	public class QueryItem
	{
		public string name;

		public string[] values;

		public QueryItem(string name, string[] values)
		{
			this.name = name;
			this.values = values;
		}
	}

	private string className;

	public ParseAnalyticsQuery(string className)
	{
		this.className = className;
	}

	public void Query(QueryItem item, QueryTerm[] terms)
	{
		ParseQuery<ParseObject> query = new ParseQuery<ParseObject>(className);
		for (int i = 0; i < terms.Length; i++)
		{
			query = query.WhereEqualTo(terms[i].name, terms[i].value);
		}
		query.FirstOrDefaultAsync().ContinueWith((Task<ParseObject> t) =>
		{
			// A failed lookup is only logged; no object is created or saved.
			if (t.IsFaulted)
			{
				ApplicationUtil.LogError("Parse query failed: " + t.Exception);
				return;
			}
			ParseObject parseObject = t.Result;
			if (parseObject == null)
			{
				parseObject = new ParseObject(className);
				for (int i = 0; i < terms.Length; i++)
				{
					parseObject[terms[i].name] = terms[i].value;
				}
			}
			IDictionary<string, object> counts = parseObject.ContainsKey(item.name) ? parseObject.Get<IDictionary<string, object>>(item.name) : new Dictionary<string, object>();
			for (int i = 0; i < item.values.Length; i++)
			{
				object count;
				// Convert.ToInt32 takes the count whatever numeric type it comes back as. A value
				// listed twice is counted twice, so counts {a=2} with values [a, a, b] become
				// {a=4, b=1}.
				counts[item.values[i]] = (counts.TryGetValue(item.values[i], out count) ? Convert.ToInt32(count) : 0) + 1;
			}
			parseObject[item.name] = counts;
			parseObject.SaveAsync();
			ApplicationUtil.Log("Parse analytics " + className + " " + item.name + ": " + string.Join(", ", counts.Select(c => c.Key + "=" + c.Value)));
		}, TaskContinuationOptions.ExecuteSynchronously);
	}
}
