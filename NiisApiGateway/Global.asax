<%@ Application Inherits="NiisApiGateway.Global" Language="C#" %>
