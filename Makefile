t7.exe: src/*.cs
	mcs -out:$@ src/*.cs

test: t7.exe
	rm -f MultiMethods.dll
	mono t7.exe | diff tests/t7.txt -
	test -s MultiMethods.dll
