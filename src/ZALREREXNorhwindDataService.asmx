<%@ WebService Language="C#" CodeBehind="ZALREREXNorhwindDataService.asmx.cs" Class="RalvaLio.ZALREREXNorhwindDataService" %>
