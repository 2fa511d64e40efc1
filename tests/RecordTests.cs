/*
 * Checks that brp copies a licence record field by field, and that GetLogWriter hands back one
 * shared, non-null instance.
 */
using Xunit;
using static Archives;

public unsafe class RecordTests
{
    [Fact]
    public void LicenceRecordCopyCopiesEveryField()
    {
        ST_ONLINE_LICENSE_REGISTORY* source = New<ST_ONLINE_LICENSE_REGISTORY>();
        ST_ONLINE_LICENSE_REGISTORY* copy = New<ST_ONLINE_LICENSE_REGISTORY>();
        *(int*)source = 42;
        // Slot 0 is an int, and slots 1 to 15 are CStringW fields; brp must copy all of them.
        for (int i = 1; i <= 15; i++)
        {
            SetText(source, i, "field" + i);
        }

        Module1.brp(copy, source);

        Assert.Equal(42, *(int*)copy);
        for (int i = 1; i <= 15; i++)
        {
            Assert.Equal("field" + i, Text(copy, i));
        }
    }

    [Fact]
    public void LogWriterIsTheSameInstanceOnEveryCall()
    {
        CLogWriter* first = Module1.GetLogWriter();

        Assert.True(first != null);
        Assert.True(Module1.GetLogWriter() == first);
    }
}
