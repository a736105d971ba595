/*
 * Defines this package's error identifiers, their message texts, and a singleton table that pairs
 * the two for the exception management framework. Each identifier is the base 11500 plus an
 * offset, and the same base is reported as the package id. Exceptions in this package pass ID.Id
 * and one of these identifiers to ExceptionError. GetErrorMessages builds the id-to-text pairs,
 * and GetUnitId returns the same unit string the exceptions use.
 */
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Gsi.CommandInterface
{
    public class ID
    {
        /// <summary>
        /// Unit identifier that this package's exceptions pass to ExceptionError and that GetUnitId
        /// returns.
        /// </summary>
        public const string Id = "CyleNor.Gsi.CommandInterface";
        /// <summary>
        /// Base of the id range: offsets 0 to 14 give ids 11500 to 11514, so IdeSendResponse is
        /// 11514.
        /// </summary>
        public const uint IdeGsiCommandInterfaceBase  = 11500;
        /// <summary>
        /// IdeUnexpected has no text in InternalErrorMessages and no entry in the table built by
        /// GetErrorMessages.
        /// </summary>
        public const uint IdeUnexpected               = IdeGsiCommandInterfaceBase + 0;
        public const uint IdeInvalidArgument          = IdeGsiCommandInterfaceBase + 1;
        public const uint IdeCommandUnsupported       = IdeGsiCommandInterfaceBase + 2;
        public const uint IdeSyntaxError              = IdeGsiCommandInterfaceBase + 3;
        public const uint IdeLexicalError             = IdeGsiCommandInterfaceBase + 4;
        public const uint IdeInvalidParameterValue    = IdeGsiCommandInterfaceBase + 5;
        public const uint IdeInvalidParameterCount    = IdeGsiCommandInterfaceBase + 6;
        public const uint IdeInvalidParameterType     = IdeGsiCommandInterfaceBase + 7;
        public const uint IdeInvalidDataId            = IdeGsiCommandInterfaceBase + 8;
        public const uint IdeInvalidToken             = IdeGsiCommandInterfaceBase + 9;
        public const uint IdeInvalidWordIndex         = IdeGsiCommandInterfaceBase + 10;
        public const uint IdeInvalidUnit              = IdeGsiCommandInterfaceBase + 11;
        public const uint IdeInvalidFunction          = IdeGsiCommandInterfaceBase + 12;
        public const uint IdeNoConsumer               = IdeGsiCommandInterfaceBase + 13;
        public const uint IdeSendResponse             = IdeGsiCommandInterfaceBase + 14;
    }

    /// <summary>
    /// Texts paired with the ids by GetErrorMessages; each constant name matches its id name
    /// without the Ide prefix.
    /// </summary>
    public class InternalErrorMessages
    {
        public const string InvalidArgument = "invalid argument passed";
        public const string CommandUnsupported = "command not supported";
        public const string SyntaxError = "syntax error";
        public const string LexicalError = "lexical error";
        public const string InvalidParameterValue = "invalid parameter value";
        public const string InvalidParameterCount = "invalid parameter count";
        public const string InvalidParameterType = "invalid parameter type";
        public const string InvalidDataId = "invalid data identifier";
        public const string InvalidToken = "invalid command";
        public const string InvalidWordIndex = "invalid or unsupported word index";
        public const string InvalidUnit = "invalid or unsupported unit";
        public const string InvalidFunction = "invalid or unknown function";
        public const string NoConsumer = "consumer for command gone";
        public const string SendResponse = "send response failed";
    }

    public class CInternalErrorMessageTable : CErrorMessageTable
    {
        /// <summary>
        /// Created on first access through Instance and then kept for the life of the process.
        /// </summary>
        private static CInternalErrorMessageTable _instance = null;
        
        public static CInternalErrorMessageTable Instance
        {
            get
            {
                // Locks on the Type object so that concurrent first calls create only one
                // instance; every call takes the lock, even after the instance exists.
                lock(typeof(CInternalErrorMessageTable))
                {
                    if (_instance == null)
                    {
                        _instance = new CInternalErrorMessageTable();
                    }
                 
                    return _instance;
                }
            }
        }

        /// <summary>
        /// Private, so Instance is the only way to obtain the table.
        /// </summary>
        private CInternalErrorMessageTable()
        {
        }

        /// <summary>
        /// Builds a new array on each call with 14 entries, one for each id from IdeInvalidArgument
        /// to IdeSendResponse. IdeSendResponse is listed before IdeNoConsumer, so the array order
        /// does not follow id order.
        /// </summary>
        public override CErrorMessage[] GetErrorMessages()
        {
            CErrorMessage[] messages =
            {
               new CErrorMessage(ID.IdeInvalidArgument, InternalErrorMessages.InvalidArgument),
               new CErrorMessage(ID.IdeCommandUnsupported, InternalErrorMessages.CommandUnsupported),
               new CErrorMessage(ID.IdeSyntaxError, InternalErrorMessages.SyntaxError),
               new CErrorMessage(ID.IdeLexicalError, InternalErrorMessages.LexicalError),
               new CErrorMessage(ID.IdeInvalidParameterValue, InternalErrorMessages.InvalidParameterValue),
               new CErrorMessage(ID.IdeInvalidParameterCount, InternalErrorMessages.InvalidParameterCount),
               new CErrorMessage(ID.IdeInvalidParameterType, InternalErrorMessages.InvalidParameterType),
               new CErrorMessage(ID.IdeInvalidDataId, InternalErrorMessages.InvalidDataId),
               new CErrorMessage(ID.IdeInvalidToken, InternalErrorMessages.InvalidToken),
               new CErrorMessage(ID.IdeInvalidWordIndex, InternalErrorMessages.InvalidWordIndex),
               new CErrorMessage(ID.IdeInvalidUnit, InternalErrorMessages.InvalidUnit),
               new CErrorMessage(ID.IdeInvalidFunction, InternalErrorMessages.InvalidFunction),
               new CErrorMessage(ID.IdeSendResponse, InternalErrorMessages.SendResponse),
               new CErrorMessage(ID.IdeNoConsumer, InternalErrorMessages.NoConsumer),
            };

            return messages;
        }

        public override EPackages GetPackageId()
        {
            // The base id 11500 doubles as the package id, cast to EPackages.
            return (EPackages) ID.IdeGsiCommandInterfaceBase ;
        }

        public override string GetUnitId()
        {
            return ID.Id;
        }
    }
}
