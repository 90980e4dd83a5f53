# Compila ActualizaXslt.exe (Release) con los archivos de src/xsltco.xslt y src/xsltSAT embebidos.
dotnet build "$PSScriptRoot/src/ActualizaXslt.csproj" -c Release
exit $LASTEXITCODE
