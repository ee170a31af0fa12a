/*
 * A row of books in the menu: the genre ID (header sprite and name key) and its book IDs.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ServerGenreData
{
    public string ID;
    public List<string> Books;
}
