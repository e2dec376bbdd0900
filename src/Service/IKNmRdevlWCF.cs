using System;
using System.ServiceModel;

namespace KNmRdevlBD.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmRdevlWCF", SessionMode = SessionMode.Required)]
    public interface IKNmRdevlWCF
    {
        [OperationContract(Action = "http://kactus/IKNmRdevlWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmRdevlWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmRdevlWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmRdevlWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmRdevlWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmRdevlWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(String ProviderName, object[] Data);

        [OperationContract(Action = "http://kactus/IKNmRdevlWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmRdevlWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKNmRdevlWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmRdevlWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(String ProviderName, ref object OwnerData);
        
        [OperationContract(Action = "http://kactus/IKNmRdevlWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmRdevlWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(String ProviderName, object Row, int RequestType, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmRdevlWCF/AS_Execute", ReplyAction = "http://kactus/IKNmRdevlWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(String ProviderName, String CommandText, ref object Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmRdevlWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmRdevlWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKNmRdevlWCF/Generic", ReplyAction = "http://kactus/IKNmRdevlWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmRdevlWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmRdevlWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/IKNmRdevlWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmRdevlWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(String pStCodProg);

        [OperationContract(Action = "http://kactus/IKNmRdevlWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmRdevlWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua,
            out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmRdevlWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmRdevlWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmRdevlWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmRdevlWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmRdevlWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmRdevlWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    };
}
