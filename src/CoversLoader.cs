/*
 * Returns a book's cover sprite by indexing the menu UI's cover collection.
 */
using UnityEngine;


public static class CoversLoader
{
    public static Sprite GetBookCover(int _bookid)
    {
        // The book id is used directly as the index, with no offset.
        return GameController.instance.MenuUI.BookCovers[_bookid];
    }
}
