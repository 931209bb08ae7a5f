/*
 * Sample program to weave: Main creates one Shop and calls GetPrice and then Buy, each printing a
 * line.
 */
using System;

namespace Shop
{
    public class Shop
    {
        public int GetPrice(string item)
        {
            Console.WriteLine("price of " + item);
            return 3;
        }

        public void Buy(string item)
        {
            Console.WriteLine("buying " + item);
        }

        static void Main()
        {
            Shop shop = new Shop();
            shop.GetPrice("tea");
            shop.Buy("tea");
        }
    }
}
