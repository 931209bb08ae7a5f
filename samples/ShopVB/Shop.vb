''' <summary>
''' Main calls GetPrice and then Buy for "tea" on one Shop; each prints a line, and GetPrice's fixed
''' result of 3 is ignored.
''' </summary>
Public Class Shop
    Public Function GetPrice(item As String) As Integer
        Console.WriteLine("price of " & item)
        Return 3
    End Function

    Public Sub Buy(item As String)
        Console.WriteLine("buying " & item)
    End Sub

    Shared Sub Main()
        Dim store As New Shop()
        store.GetPrice("tea")
        store.Buy("tea")
    End Sub
End Class
