/*
 * Reads a command word and a folder path from the arguments and passes the path to the
 * service-removal helper, retrying after three-second pauses while it returns false or throws. The
 * command word appears only in console messages.
 */
using System;

namespace WelteVo
{
  class Program
  {
    /// <summary>
    /// Attempts after the first, so there are at most four calls in all.
    /// </summary>
    private const int numOfRetry = 3;

    static void Main(string[] args)
    {
      string argCommand = "";
      string argDesktopFolder = "";
      if (args.Length > 0)
      {
        argCommand = args[0];
      }
      if (args.Length > 1)
      {
        argDesktopFolder = args[1];
      }

      int numRetried = 0;
      Console.WriteLine("Start " + argCommand + " services.");
      bool isCompleted = DeleteAllServices(argDesktopFolder);
      // An exception inside the loop still counts as a retry, so the loop always ends.
      while (!isCompleted && numRetried < numOfRetry)
      {
        try
        {
          System.Threading.Thread.Sleep(3000);
          isCompleted = DeleteAllServices(argDesktopFolder);
          numRetried += 1;
          Console.WriteLine(string.Format("Retry {0}", numRetried));
        }
        catch
        {
          numRetried += 1;
          Console.WriteLine(string.Format("Retry {0}", numRetried));
        }
      }

      if (isCompleted)
      {
        Console.WriteLine("Finished " + argCommand + " services.");
      }
      else
      {
        Console.WriteLine("Failed to " + argCommand + " services. Try restart!.");
      }
    }

    private static bool DeleteAllServices(string imagePath)
    {
      return ServiceHelper.RemoveService(imagePath);
    }
  }
}
