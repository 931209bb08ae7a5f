Public Class Shop
    Public Function GetPrice(item As String) As Integer
        Console.WriteLine("price of " & item)
        Return 3
    End Function

    Public Sub Buy(item As String)
        Console.WriteLine("buying " & item)
    End Sub

    Public Sub Pack(item As String)
        Console.WriteLine("packing " & item)
    End Sub

    Shared Sub Main()
        Dim store As New Shop()
        store.GetPrice("tea")
        store.Buy("tea")
        store.Pack("tea")
    End Sub
End Class
