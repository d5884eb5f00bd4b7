/*
 * Declares the print server's operations: starting it, printing a card by its ID, printing a
 * project file with given field values, rendering card preview bitmaps and taking a member's
 * picture; PrintServer implements it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CardProduction.PrintingServer
{
    public interface IPrintServer
    {
        Task Start();
        void Print(String webServerUrl, String authToken, int projectId, int cardId);
        bool PrintMember(string projectFilePath, Dictionary<string, object> fields);
        System.Drawing.Bitmap[] Preview(String webServerUrl, String authToken, int projectId, String cardType, String ssn);
        bool TakePicture(String webServerUrl, String authToken, int projectId, String ssn);
    }
}
