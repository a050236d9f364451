/*
 * Stands in for FacebookManager.MakeGraphRequest by answering synchronously with batches of 20
 * generated users, shaped like a graph response. Each entry carries the fields FacebookUser reads,
 * including a nested non-silhouette picture. Init must run before the first request, because it
 * creates the generators and the list of used ids. Every call advances a batch counter, and the
 * fixed paging and summary values are returned unchanged.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using MiniJSON;

public class FakeFacebookManager
{
	static System.Random _randomIdGenerator;
	static System.Random _randomNameGenerator;
	static List<int> _randomIds;
	static string[] _names = new string[]
	{
		"Maynard Rance",
		"Carina Mabery",
		"Cordell Kearney",
		"Gwyneth Gabel",
		"Lorriane Bowling",
		"Kristopher Mcglinchey",
		"Donya Schoen",
		"Ofelia Daughtry",
		"Malena Gaudet",
		"Callie Cruz",
		"Hobert Marlette",
		"Cathy Weinert",
		"Rico Mckown",
		"Keturah Berrier",
		"Lynetta Blumenthal",
		"Dagny Manross",
		"Sherril Greenblatt",
		"Mervin Viggiano",
		"Therese Decelles",
		"Earnest Haile",
		"Ignacio Edlund",
		"Monte Keough",
		"Bao Twiford",
		"Myesha Dray",
		"Glen Roeder",
		"Shonna Pendley",
		"Alina Luk",
		"Chieko Seiber",
		"Dawne Amey",
		"Courtney Cairns",
		"Bobette Niemiec",
		"Isaura Kovacich",
		"Georgine Fuchs",
		"Nicole Burruel",
		"Kurtis Lemke",
		"Paulene Lichtenstein",
		"Zenaida Aaron",
		"Sirena Tillinghast",
		"Hee Albro",
		"Ramona Reavis",
		"Malissa Mcdermott",
		"Karon Garabedian",
		"Gilberte Wiley",
		"Milda Pullins",
		"Madelene Warman",
		"Geraldo Hogue",
		"Roger Foraker",
		"Starla Schrum",
		"Harriette Redus",
		"Hyacinth Usry"
	};

	static int _batch;

	static string _usersResponse = 
@"{
	""data"": [],
	""paging"": {
	""next"": """"
	},
	""summary"": {
	""total_count"": 213
	}
}";

	public static void Init()
	{
		// The id generator's seed comes from another Random in the range 100 to 499, so ids differ
		// between runs. The name generator is seeded with the list length, so the name order is
		// the same after every Init.
		_randomIdGenerator = new System.Random(new System.Random().Next(100, 500));
		_randomNameGenerator = new System.Random(_names.Length);
		_randomIds = new List<int>();
		_batch = 0;
	}

	public static void MakeGraphRequest(string endpoint, HttpMethod method, Dictionary<string, string> parameters, Action<ModelResponse, Dictionary<string, object>> completion)
	{
		// All arguments are ignored, and completion runs before this method returns.
		Dictionary<string, object> users = GetNextUserBatchResponse();
		
		completion(ModelResponse.Success, users);
	}
	
	static Dictionary<string, object> GetNextUserBatchResponse()
	{
		_batch++;
		Debug.Log("Fake facebook batch returned:" + _batch);
		// The template is parsed again on each call, so every batch starts with a fresh empty data
		// list.
		var dict = Json.Deserialize(_usersResponse) as Dictionary<string, object>;
		var data = dict["data"] as List<object>;
		for (int i = 0; i < 20; i++)
		{
			// Ids are drawn from 1000 to 4999 and redrawn while already used, so they are unique
			// across all batches since Init; names can repeat.
			int userId = _randomIdGenerator.Next(1000, 5000);
			while (_randomIds.Any(x=>x == userId))
			{
				userId = _randomIdGenerator.Next(1000, 5000);				
			}
			int nameIndex = _randomNameGenerator.Next(0, _names.Length);
			var entry = new Dictionary<string, object>();
			entry["name"] = _names[nameIndex];
			entry["id"] = userId.ToString();
			// The first name is the text before the first space.
			entry["first_name"] = _names[nameIndex].Split(' ')[0];
			entry["installed"] = true;
			var innerData = new Dictionary<string, object>();
			innerData.Add("is_silhouette", false);
			innerData.Add("url", "http://img.example/fake_user_picture.png");
			var picture = new Dictionary<string, object>
			{
				{"data", innerData}
			};
			entry["picture"] = picture;
			data.Add (entry);
			_randomIds.Add(userId);
		}
		
		return dict;
	}
}
