/*
 * The catalogue (stories.json) as JsonUtility reads it: books, genres, A/B tests and the settings
 * the client reads at start-up.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ServerStoriesJSONData
{
    public ServerBookData[] Books;
    public ServerGenreData[] Genres;
    public List<ServerABTestData> ABTests;
    public string NewGenresVersion;
    public bool IAPValidationMode;
    public string AskGenderMode;
    public bool AskGenderNotice;
    public string ChooseFirstStoryMode;
    public int AB_AskRateWindowChapterN;
    public bool AB_HideExitButtonBetween1And2Chapters;
}
