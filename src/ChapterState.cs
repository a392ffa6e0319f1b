// Position of the shown chapter among the map's chapters.
public enum ChapterState
{
	Begin, Middle, End, OnlyOne
}
